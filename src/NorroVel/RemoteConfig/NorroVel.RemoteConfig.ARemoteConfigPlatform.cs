/*
 * Holds the remote-config lifecycle flags and raises a static event when each one changes. The
 * backing fields and the events are static, so every platform instance and every generic subclass
 * shares one set of flags and one set of subscribers. Subclasses change a flag through its
 * protected setter, which fires the matching event only on a real change, or call a Call* method
 * to fire an event without touching any state.
 */
using System;

namespace NorroVel.RemoteConfig
{
    public abstract class ARemoteConfigPlatform
    {
        public static event Action<bool> OnInitializeComplete;
        public static event Action<bool> OnSetDefaultValues;
        public static event Action<bool> OnFetchComplete;
        public static event Action<bool> OnCacheActivate;

        static bool _isInitialized;

        /// <summary>
        /// This field is nullable so that the first assignment is always reported, even when the
        /// value assigned is false. Until then the getter reports false.
        /// </summary>
        static bool? _fetchedAndActivated;

        static bool _settedDefaultValues;

        static bool _settedCacheValues;
        
        public bool IsInitialized
        {
            get => _isInitialized;
            protected set
            {
                // Setting the same value twice raises the event only once.
                bool isChanged = _isInitialized != value;
                
                _isInitialized = value;
                
                if(isChanged)
                    OnInitializeComplete?.Invoke(_isInitialized);
            }
        }

        public bool FetchedAndActivated
        {
            get => _fetchedAndActivated.GetValueOrDefault();
            protected set
            {
                // Setting false the first time raises OnFetchComplete(false). Setting false again
                // raises nothing.
                bool isChanged = _fetchedAndActivated != value || !_fetchedAndActivated.HasValue;

                _fetchedAndActivated = value;
                
                if(isChanged)
                    OnFetchComplete?.Invoke(_fetchedAndActivated.Value);
            }
        }

        public bool SettedDefaultValues
        {
            get => _settedDefaultValues;
            protected set
            {
                bool isChanged = _settedDefaultValues != value;

                _settedDefaultValues = value;
                
                if(isChanged)
                    OnSetDefaultValues?.Invoke(_settedDefaultValues);
            }
        }

        public bool SettedCacheValues
        {
            get => _settedCacheValues;
            protected set
            {
                bool isChanged = _settedCacheValues != value;

                _settedCacheValues = value;
                
                if(isChanged)
                    OnCacheActivate?.Invoke(_settedCacheValues);
            }
        }

        /// <summary>
        /// This fires regardless of the flag and leaves IsInitialized unchanged, so a subscriber
        /// can receive a value that differs from the property.
        /// </summary>
        protected void CallInitializeCompleted(bool success)
        {
            OnInitializeComplete?.Invoke(success);
        }

        protected void CallSetDefaultsCompleted(bool success)
        {
            OnSetDefaultValues?.Invoke(success);
        }

        protected void CallFetchCompleted(bool success)
        {
            OnFetchComplete?.Invoke(success);
        }

        protected void CallCacheActivate(bool success)
        {
            OnCacheActivate?.Invoke(success);
        }
    }
}
