/*
 * Remote config contracts: a value with a default and int, float and string getters that take an
 * optional isDefault flag; an enum-keyed table of default values; and a native wrapper that
 * returns a double, long or string.
 */
using System;
using System.Collections.Generic;

namespace NorroVel.RemoteConfig
{
    public interface IRemoteConfigValue
    {
        public object DefaultValue { get; }
        
        int GetInt(bool isDefault = false);
        float GetFloat(bool isDefault = false);
        string GetString(bool isDefault = false);
    }

    public interface IRemoteDefaultValues<TKey> where TKey : Enum
    {
        Dictionary<TKey, RemoteConfigValue> Defaults { get; }
    }

    public interface IRemoteNativeWrapper
    {
        public double GetRemoteDouble();
        public long GetRemoteLong();
        public string GetRemoteString();
    }
}
