/*
 * GDPR provider that always answers that no prompt is needed, so LegalManager goes straight to
 * finishing; accepting changes nothing.
 */
using System;

namespace NorroVel.Legal
{
    public class NoGdprPlatform : AGdprPlatform
    {
        public NoGdprPlatform(string overrideGdprKey)
            : base(overrideGdprKey)
        {
        }

        public override void RequestToCheckShouldShowGDPR(Action<bool> result)
        {
            result?.Invoke(false);
        }

        public override void OnGdprClickedAccept()
        {
        }
    }
}
