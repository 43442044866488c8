/*
 * GDPR provider that asks for the prompt until the user accepts, then remembers acceptance in
 * PlayerPrefs.
 */
using System;

namespace NorroVel.Legal
{
    public class DefaultGdprPlatform : AGdprPlatform
    {
        public DefaultGdprPlatform(string overrideGdprKey)
            : base(overrideGdprKey)
        {
        }

        public override void RequestToCheckShouldShowGDPR(Action<bool> result)
        {
            // The callback runs synchronously: it gets false once acceptance is stored and true
            // otherwise.
            if (IsGDPRAccepted)
            {
                result?.Invoke(false);
                return;
            }

            result?.Invoke(true);
        }

        public override void OnGdprClickedAccept()
        {
            IsGDPRAccepted = true;
        }
    }
}
