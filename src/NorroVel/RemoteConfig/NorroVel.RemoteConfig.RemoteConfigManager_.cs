/*
 * Static entry point for reading remote config by enum key. Because the class is generic, each
 * TKey gets its own platform field. Initialize builds a MockupRemoteConfigPlatform, initialises it
 * with the defaults and then attaches handlers that forward the base platform's static events to
 * this class's events. Every read, write and check after that passes the same guard, which throws
 * unless a platform exists and reports itself initialised, and then delegates to the platform
 * method of the same name.
 */
using System;
using System.Collections.Generic;

namespace NorroVel.RemoteConfig
{
    public static class RemoteConfigManager<TKey> where TKey: Enum
    {
        public static event Action<bool> OnInitializeComplete;
        public static event Action<bool> OnSetDefaultValues;
        public static event Action<bool> OnFetchComplete;

        /// <summary>
        /// This reads the shared static flag through the platform, so it is false before Initialize
        /// assigns a platform or while that flag is off.
        /// </summary>
        public static bool IsInitialized => _platform?.IsInitialized ?? false;

        public static bool FetchedAndActivated => _platform?.FetchedAndActivated ?? false;

        public static bool SettedCacheValues => _platform?.SettedCacheValues ?? false;

        public static bool SettedDefaultValues => _platform?.SettedDefaultValues ?? false;

        /// <summary>
        /// Each Initialize call replaces this field, and the previous platform is dropped.
        /// </summary>
        static MockupRemoteConfigPlatform<TKey> _platform;

        public static void Initialize(IRemoteDefaultValues<TKey> defaultClass)
        {
            // Uses the Defaults dictionary of the given object, so a null argument throws
            // NullReferenceException here.
            Initialize(defaultClass.Defaults);
        }

        public static void Initialize(Dictionary<TKey, RemoteConfigValue> defaults)
        {
            _platform = new MockupRemoteConfigPlatform<TKey>();

            // The mockup raises its completion events inside this call, before the handlers below
            // are attached, so this class does not forward those first events.
            _platform.Initialize(defaults);

            // Each Initialize call adds another forwarding handler, so after two calls every base
            // event reaches these subscribers twice. OnCacheActivate has no counterpart in this
            // class.
            ARemoteConfigPlatform.OnInitializeComplete += success => OnInitializeComplete?.Invoke(success);
            
            ARemoteConfigPlatform.OnFetchComplete += success => OnFetchComplete?.Invoke(success);
            
            ARemoteConfigPlatform.OnSetDefaultValues += success => OnSetDefaultValues?.Invoke(success);
        }
        
        public static int GetInt(TKey key, bool isDefault = false)
        {
            // The same guard opens every accessor below, and its message names the operation and
            // the key, such as "get int by key MaxLevel".
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get int by key {key}");

            // Even when the caller passes false, the platform still forces isDefault to true while
            // no fetch or cache is flagged.
            return _platform.GetInt(key, isDefault);
        }
        
        public static string GetString(TKey key, bool isDefault = false)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get string by key {key}");
            
            return _platform.GetString(key, isDefault);
        }
        
        public static float GetFloat(TKey key, bool isDefault = false)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get float by key {key}");
            
            return _platform.GetFloat(key, isDefault);
        }
        
        public static bool GetBool(TKey key, bool isDefault = false)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get bool by key {key}");
            
            return _platform.GetBool(key, isDefault);
        }

        public static T GetClass<T>(TKey key, bool isDefault = false)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get class {typeof(T).Name} by key {key}");

            // If the value does not parse, the default JSON is parsed instead, and the result is
            // default(T) when that fails too.
            return _platform.GetClass<T>(key, isDefault);
        }

        
        
        
        /// <summary>
        /// Returns the PlayerPrefs override if one was stored, and the remote value otherwise.
        /// </summary>
        public static int GetLocalInt(TKey key)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get local int by key {key}");
            
            return _platform.GetLocalInt(key);
        }
        
        public static void SetLocalInt(TKey key, int value)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try set local int by key {key}");
            
            _platform.SetLocalInt(key, value);
        }

        public static bool GetLocalBool(TKey key)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get local bool by key {key}");
            
            return _platform.GetLocalBool(key);
        }
        
        public static void SetLocalBool(TKey key, bool value)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try set local bool by key {key}");
            
            _platform.SetLocalBool(key, value);
        }
        
        public static string GetLocalString(TKey key)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try get local string by key {key}");
            
            return _platform.GetLocalString(key);
        }
        
        public static void SetLocalString(TKey key, string value)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try set local string by key {key}");
            
            _platform.SetLocalString(key, value);
        }

        public static bool HasLocalKey(TKey key)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try check has local key {key}");
            
            return _platform.HasLocalKey(key);
        }

        /// <summary>
        /// Stores the current value only when no local override exists yet.
        /// </summary>
        public static void SaveIfNotSavedInt (TKey key)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try save inf not saved int by key {key}");
            
            _platform.SaveIfNotSavedInt(key);
        }
        
        public static void SaveIfNotSavedString (TKey key)
        {
            if (_platform == null || !_platform.IsInitialized)
                throw new Exception($"[RemoteConfigManager] Not initialized on try save inf not saved string by key {key}");
            
            _platform.SaveIfNotSavedString(key);
        }
    }
}
