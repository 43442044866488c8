/*
 * Base class for GDPR providers that keeps the accepted flag in PlayerPrefs under a per-instance
 * key; subclasses decide whether the prompt must be shown and what accepting does.
 */
using System;
using UnityEngine;

namespace NorroVel.Legal
{
    public abstract class AGdprPlatform
    {
        /// <summary>
        /// The only constructor overwrites this value on every instance.
        /// </summary>
        protected string _overrideGdprKey = "local_gdpr_accepted";

        public bool IsGDPRAccepted
        {
            // Acceptance is stored as 1. A missing key reads as 0, so a fresh install counts as
            // not accepted.
            get => PlayerPrefs.GetInt(_overrideGdprKey, 0) == 1;
            set
            {
                PlayerPrefs.SetInt(_overrideGdprKey, value ? 1 : 0);
            }
        }
        
        public AGdprPlatform(string overrideGdprKey)
        {
            _overrideGdprKey = overrideGdprKey;
        }

        public virtual void Initialize(Action<GdprError> error)
        {
        }

        public abstract void RequestToCheckShouldShowGDPR(Action<bool> result);

        public virtual void ShowConsent(Action<bool> onSuccess)
        {
        }

        public virtual void ShowConsentFromSettings(Action<bool> onSuccess)
        {
        }

        public abstract void OnGdprClickedAccept();
    }
}
