/*
 * Holds the default remote-config values keyed by RemoteKey, each with a default number and its
 * key string. The vibration, music and sounds entries default to 1 and accept only values of 0 or
 * more.
 */
using System.Collections.Generic;
using NorroVel.RemoteConfig;

namespace Assets.Script.RemoteConfig
{
    public class RemoteValues
    {
        /// <summary>
        /// cmp_tcf_days defaults to 7 and has no validator.
        /// </summary>
        public static readonly Dictionary<RemoteKey, RemoteConfigValue> _defaults =
            new Dictionary<RemoteKey, RemoteConfigValue>
            {
                { RemoteKey.vibration, new RemoteConfigValue(1, "vibration", value => RemoteValueValidators.IsGreaterOrEqualThen(value, 0)) },
                { RemoteKey.music, new RemoteConfigValue(1, "music", value => RemoteValueValidators.IsGreaterOrEqualThen(value, 0)) },
                { RemoteKey.sounds, new RemoteConfigValue(1, "sounds", value => RemoteValueValidators.IsGreaterOrEqualThen(value, 0)) },
                { RemoteKey.cmp_tcf_days, new RemoteConfigValue(7, "cmp_tcf_days") },
            };
    }
}
