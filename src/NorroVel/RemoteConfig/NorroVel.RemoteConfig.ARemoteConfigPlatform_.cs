/*
 * Adds a dictionary of RemoteConfigValue defaults, keyed by enum, on top of the shared flags and
 * serves all reads from it. Initialize first normalises the defaults and then asks the subclass to
 * attach native getters, so those getters see the final dictionary. Every typed getter returns the
 * default value until a fetch or a cache activation has been reported, and GetClass parses a
 * string value as JSON, retrying with the default if that fails. The Local* methods keep per-key
 * overrides in PlayerPrefs under "remote_" plus the enum name and fall back to the remote value
 * when no override is stored.
 */
using System;
using System.Collections.Generic;
using NorroVel.Tools.Extensions;
using Newtonsoft.Json;
using UnityEngine;

namespace NorroVel.RemoteConfig
{
    public abstract class ARemoteConfigPlatform<TKey> : ARemoteConfigPlatform where TKey : Enum
    {
        /// <summary>
        /// Every getter indexes this dictionary directly, so a key missing from the defaults throws
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<TKey, RemoteConfigValue> _defaults = new Dictionary<TKey, RemoteConfigValue>();

        protected abstract void ConnectNativeRemoteGetters();
        
        public virtual void Initialize(Dictionary<TKey, RemoteConfigValue> defaults)
        {
            _defaults = DefaultValidation(defaults);
            // This must run after _defaults is assigned, because implementations walk _defaults to
            // wire up each value.
            ConnectNativeRemoteGetters();
        }

        protected virtual Dictionary<TKey, RemoteConfigValue> DefaultValidation(Dictionary<TKey, RemoteConfigValue> defaults)
        {
            foreach (var pair in defaults)
            {
                var defaultKey = pair.Key;
                var defaultValue = pair.Value;
                
                // Forces each value's Key to the enum member name, so key MaxLevel gives Key
                // "MaxLevel". The caller's dictionary is returned and used as it is, which means
                // the caller's value objects are modified.
                if(defaultKey.ToString() != defaultValue.Key)
                    defaultValue.Key = defaultKey.ToString();
            }

            return defaults;
        }

        public virtual int GetInt(TKey key, bool isDefault = false)
        {
            // Until a fetch or a cache activation is flagged, a caller's isDefault=false is
            // overridden to true.
            if (!FetchedAndActivated && !SettedCacheValues)
                isDefault = true;
            
            return _defaults[key].GetInt(isDefault);
        }
        
        public virtual string GetString(TKey key, bool isDefault = false)
        {
            if (!FetchedAndActivated && !SettedCacheValues)
                isDefault = true;
            
            return _defaults[key].GetString(isDefault);
        }
        
        public virtual float GetFloat(TKey key, bool isDefault = false)
        {
            if (!FetchedAndActivated && !SettedCacheValues)
                isDefault = true;
            
            return _defaults[key].GetFloat(isDefault);
        }
        
        public virtual bool GetBool(TKey key, bool isDefault = false)
        {
            if (!FetchedAndActivated && !SettedCacheValues)
                isDefault = true;
            
            return _defaults[key].GetBool(isDefault);
        }

        public virtual T GetClass<T>(TKey key, bool isDefault = false)
        {
            if (!FetchedAndActivated && !SettedCacheValues)
                isDefault = true;

            // Exceptions thrown by GetString itself are outside the try blocks and reach the
            // caller.
            var json = GetString(key, isDefault);

            T result;
            
            try
            {
                result = JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                result = default;
            }
            
            // A null result covers both a parse failure and JSON that deserialises to null, such
            // as the text "null". The default is then parsed instead, and if that also fails the
            // result is default(T).
            if (result == null)
            {
                try
                {
                    result = JsonConvert.DeserializeObject<T>((string)_defaults[key].DefaultValue);
                }
                catch
                {
                    result = default;
                }
            }

            return result;
        }

        public virtual int GetLocalInt(TKey key)
        {
            // Key MaxLevel reads the PlayerPrefs entry "remote_MaxLevel". Once that entry is set,
            // it wins over any remote value.
            var localKey = "remote_" + key;
            if (PlayerPrefs.HasKey(localKey))
                return PlayerPrefs.GetInt(localKey);
            else
                return GetInt(key);
        }
        
        public virtual void SetLocalInt(TKey key, int value)
        {
            var localKey = "remote_" + key;

            PlayerPrefs.SetInt(localKey, value);
        }

        public virtual bool GetLocalBool(TKey key)
        {
            var localKey = "remote_" + key;

            if (PlayerPrefs.HasKey(localKey))
                return PlayerPrefsExtensions.GetBool(localKey);
            else
                return GetBool(key);
        }
        
        public virtual void SetLocalBool(TKey key, bool value)
        {
            var localKey = "remote_" + key;

            PlayerPrefsExtensions.SetBool(localKey, value);
        }
        
        public virtual string GetLocalString(TKey key)
        {
            var localKey = "remote_" + key;
            if (PlayerPrefs.HasKey(localKey))
                return PlayerPrefs.GetString(localKey);
            else
                return GetString(key);
        }
        
        public virtual void SetLocalString(TKey key, string value)
        {
            var localKey = "remote_" + key;

            PlayerPrefs.SetString(localKey, value);
        }

        public virtual bool HasLocalKey(TKey key)
        {
            return PlayerPrefs.HasKey("remote_" + key);
        }

        public virtual void SaveIfNotSavedInt (TKey key)
        {
            // Stores the value only on the first call. Later calls and later remote changes leave
            // the stored copy alone, and GetLocalInt keeps returning it.
            if(!HasLocalKey(key))
                SetLocalInt(key, GetInt(key));
        }
        
        public virtual void SaveIfNotSavedString (TKey key)
        {
            if(!HasLocalKey(key))
                SetLocalString(key, GetString(key));
        }
    }
}
