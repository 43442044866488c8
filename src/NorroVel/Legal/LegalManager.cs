/*
 * Static coordinator for the legal flow. Initialize records the callbacks and the GDPR key, then
 * asks the GDPR platform whether a prompt is needed. If so, it calls onGdprShouldShow; if not, it
 * finishes the GDPR step at once. Finishing, either immediately or through OnAcceptGdpr, reports
 * the acceptance flag, hands the consent events to the consent platform and prepares it. Both
 * platforms are built lazily, with MockupConsentPlatform and NoGdprPlatform as defaults, and the
 * IDFA helper becomes a persistent GameObject on first use.
 */
using System;
using UnityEngine;

namespace NorroVel.Legal
{
    public static class LegalManager
    {
        public static event Action<bool> OnConsentRegionChanged;
        public static event Action OnConsentFormLoaded;
        public static event Action OnConsentFormShown;
        public static event Action OnConsentFormClosed;
        
        private static AConsentPlatform _consentPlatform;
        private static IErrorView _errorWindow;

        private static AConsentPlatform ConsentPlatform
        {
            get
            {
                // Created on first access and then kept in the static field.
                if (_consentPlatform == null)
                {
                        _consentPlatform = new MockupConsentPlatform();
                }

                return _consentPlatform;
            }
        }

        private static bool _isConsentBlockFlow;

        public static bool IsConsentNeed => ConsentPlatform.IsConsentNeed;
        public static bool IsConsentRegion => ConsentPlatform.IsConsentRegion;

        private static void PrepareConsent()
        {
            // Delegates are copied by value, so handlers added to these events afterwards are not
            // seen by the platform until PrepareConsent runs again.
            ConsentPlatform.OnConsentRegionChanged = OnConsentRegionChanged;
            ConsentPlatform.OnConsentFormLoaded = OnConsentFormLoaded;
            ConsentPlatform.OnConsentFormShown = OnConsentFormShown;
            ConsentPlatform.OnConsentFormClosed = OnConsentFormClosed;

            ConsentPlatform.PrepareConsent();
        }

        public static void ShowConsent(Action<bool> onSuccess)
        {
            ConsentPlatform.ShowConsent(onSuccess);
        }

        public static void ShowConsentFromSettings(Action<bool> onSuccess)
        {
           ConsentPlatform.ShowConsentFromSettings(onSuccess);
        }

        private static Func<int> _cmpDays;

        private static Action<bool> _gdprSuccessAccepted;
        private static Action _gdprShouldShow;

        private static IGdprPlatformView _gdprWindow;
        private static string _overrideGdprKey;
        private static AGdprPlatform _gdprPlatform;

        private static AGdprPlatform GdprPlatform
        {
            get
            {
                if(_gdprPlatform == null)
                {
                    // The platform is built with the key stored at first access, so
                    // _overrideGdprKey must be set before anything reads GdprPlatform. A platform
                    // created earlier keeps a null key.
                    _gdprPlatform = new NoGdprPlatform(_overrideGdprKey);
                }

                return _gdprPlatform;
            }
        }
        
        private static void AfterGdprEnd()
        {
            // Reports the stored acceptance once and then clears the callback. Later calls still
            // re-prepare consent but no longer notify.
            _gdprSuccessAccepted?.Invoke(GdprPlatform.IsGDPRAccepted);
            _gdprSuccessAccepted = null;
            PrepareConsent();
        }
        
        public static void OnAcceptGdpr()
        {
            // Acceptance is recorded before AfterGdprEnd, so the reported flag includes it.
            GdprPlatform.OnGdprClickedAccept();
            if (_gdprWindow != null)
            {
                // Unsubscribing stops a second accept event from running the end of the GDPR step
                // again.
                _gdprWindow.OnGdprWindowAccept -= OnAcceptGdpr;
            }

            AfterGdprEnd();
        }
        
        private static IdfaHelper _idfaHelper;

        public static IdfaHelper IdfaHelper
        {
            get
            {
                CheckIdfaInstance();
                return _idfaHelper;
            }
        }

        public static bool IsIdfaNeed => NorroVel.Legal.IdfaHelper.IDFANeed;

        public static event Action OnIdfaRequested
        {
            add
            {
                // Makes sure the helper exists before handlers are attached to its static event.
                CheckIdfaInstance();
                NorroVel.Legal.IdfaHelper.OnIdfaRequested += value;
            }
            remove
            {
                CheckIdfaInstance();
                NorroVel.Legal.IdfaHelper.OnIdfaRequested -= value;
            }
        }

        private static void CheckIdfaInstance()
        {
            // Unity's null check also treats a destroyed helper as null, so the helper is
            // recreated if its GameObject was destroyed.
            if (_idfaHelper != null)
            {
                return;
            }

            _idfaHelper = new GameObject("IdfaHelper").AddComponent<IdfaHelper>();
            // Keeps the helper alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(_idfaHelper.gameObject);
        }
        
        public static void Initialize(string overrideGdprKey, Action onGdprShouldShow, Action<bool> onGdprSuccessAccepted)
        {
            _gdprShouldShow = onGdprShouldShow;
            _gdprSuccessAccepted = onGdprSuccessAccepted;
            // Set before the GdprPlatform call below, which may create the platform with this key.
            _overrideGdprKey = overrideGdprKey;

            GdprPlatform.RequestToCheckShouldShowGDPR(result =>
            {
                // With NoGdprPlatform the callback arrives synchronously with false, so the GDPR
                // step ends inside Initialize.
                if (!result)
                {
                    AfterGdprEnd();
                    return;
                }

                _gdprShouldShow?.Invoke();
                // Cleared so that the show callback runs at most once per Initialize.
                _gdprShouldShow = null;
            });
        }
        
        public static void Initialize(IGdprPlatformView gdprWindow, string overrideGdprKey, Action onGdprShouldShow, Action<bool> onGdprSuccessAccepted)
        {
            _gdprWindow = gdprWindow;
            // The window is subscribed before the check, so an accept click reaches OnAcceptGdpr.
            if (_gdprWindow != null)
            {
                _gdprWindow.OnGdprWindowAccept += OnAcceptGdpr;
            }
            
            Initialize(overrideGdprKey, onGdprShouldShow, onGdprSuccessAccepted);
        }

        public static void Initialize(IGdprPlatformView gdprWindow, IErrorView errorWindow, bool isConsentBlockFlow, Func<int> cmpDays, string overrideGdprKey, Action onGdprShouldShow, Action<bool> onGdprSuccessAccepted)
        {
            // Stores the error window, the block-flow flag and the day-count provider, then
            // continues through the window overload.
            _errorWindow = errorWindow;
            _isConsentBlockFlow = isConsentBlockFlow;
            _cmpDays = cmpDays;
            Initialize(gdprWindow, overrideGdprKey, onGdprShouldShow, onGdprSuccessAccepted);
        }
    }
}
