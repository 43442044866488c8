/*
 * Ready-made checks that can be passed as a RemoteConfigValue custom validation, since that class
 * implements IRemoteNativeWrapper. Each check reads the raw remote value through GetRemoteLong,
 * GetRemoteDouble or GetRemoteString, which fall back to the default when the getter reports no
 * value, and compares it with the given limits.
 */
using Newtonsoft.Json;

namespace NorroVel.RemoteConfig
{
    public static class RemoteValueValidators
    {
        public static bool IsGreaterOrEqualThen(IRemoteNativeWrapper value, int checkValue)
        {
            long remoteValue = value.GetRemoteLong();
            
            // The int limit is widened to long before comparing, so the comparison cannot
            // overflow.
            return remoteValue >= checkValue;
        }
        
        public static bool IsGreaterOrEqualThen(IRemoteNativeWrapper value, float checkValue)
        {
            double remoteValue = value.GetRemoteDouble();
            
            return remoteValue >= checkValue;
        }
        
        
        
        
        
        public static bool IsGreaterThen(IRemoteNativeWrapper value, int checkValue)
        {
            long remoteValue = value.GetRemoteLong();
            
            return remoteValue > checkValue;
        }
        
        public static bool IsGreaterThen(IRemoteNativeWrapper value, float checkValue)
        {
            double remoteValue = value.GetRemoteDouble();
            
            return remoteValue > checkValue;
        }
        
        
        
        
        
        public static bool IsRange(IRemoteNativeWrapper value, int from, int to)
        {
            long remoteValue = value.GetRemoteLong();
            
            // The range is half-open: IsRange(v, 1, 10) accepts 1 to 9 and rejects 10.
            return remoteValue >= from && remoteValue < to;
        }
        
        public static bool IsRange(IRemoteNativeWrapper value, float from, float to)
        {
            double remoteValue = value.GetRemoteDouble();

            return remoteValue >= from && remoteValue < to;
        }
        
        
        
        
        
        public static bool IsValidJson<T>(IRemoteNativeWrapper value)
        {
            string remoteValue = value.GetRemoteString();

            // Malformed JSON throws instead of returning false. Inside IsRemoteValid, that
            // exception also counts as invalid.
            T result = JsonConvert.DeserializeObject<T>(remoteValue);

            return result != null;
        }
        
        public static bool IsSplitedBy(IRemoteNativeWrapper value, char split)
        {
            // A minimum of two parts means at least one separator must appear: "a,b" passes, while
            // "a" and "" fail.
            return IsSplitedByWithMinCount(value, 2, split);
        }
        public static bool IsSplitedBy(IRemoteNativeWrapper value, params char[] split)
        {
            return IsSplitedByWithMinCount(value, 2, split);
        }
        

        public static bool IsSplitedByWithMinCount(IRemoteNativeWrapper value, int minCount, char split)
        {
            string remoteValue = value.GetRemoteString();
            
            // Split keeps empty parts, so "," alone already gives two parts and passes.
            return remoteValue.Split(split).Length >= minCount;
        }
        public static bool IsSplitedByWithMinCount(IRemoteNativeWrapper value, int minCount, params char[] split)
        {
            string remoteValue = value.GetRemoteString();
            
            return remoteValue.Split(split).Length >= minCount;
        }
    }
}
