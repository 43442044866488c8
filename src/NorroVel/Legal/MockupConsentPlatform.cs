/*
 * Consent provider that reports no consent region and no need for consent; preparing does nothing,
 * and the show methods never invoke onSuccess.
 */
using System;

namespace NorroVel.Legal
{
    public class MockupConsentPlatform : AConsentPlatform
    {
        public override bool IsConsentRegion => false;
        public override bool IsConsentNeed => false;

        public override void PrepareConsent()
        {
        }

        public override void ShowConsent(Action<bool> onSuccess)
        {
         
        }

        public override void ShowConsentFromSettings(Action<bool> onSuccess)
        {
        }
    }
}
