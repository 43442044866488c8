/*
 * Base class for consent providers: subclasses report whether the user is in a consent region and
 * whether consent is needed, prepare the form, and show it with a success callback.
 */
using System;

namespace NorroVel.Legal
{
    public abstract class AConsentPlatform
    {
        /// <summary>
        /// These are plain delegate fields rather than events, so LegalManager can overwrite each
        /// one with a single assignment.
        /// </summary>
        public Action<bool> OnConsentRegionChanged;
        public Action OnConsentFormLoaded;
        public Action OnConsentFormShown;
        public Action OnConsentFormClosed;

        public abstract bool IsConsentRegion { get; }
        public abstract bool IsConsentNeed { get; }
        
        public abstract void PrepareConsent();
        public abstract void ShowConsent(Action<bool> onSuccess);
        public abstract void ShowConsentFromSettings(Action<bool> onSuccess);
    }
}
