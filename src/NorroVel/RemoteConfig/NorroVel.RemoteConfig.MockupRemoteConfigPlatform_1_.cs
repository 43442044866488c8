/*
 * Platform whose native getters return each value's own default, and which reports every stage
 * complete as soon as Initialize returns.
 */
using System;
using System.Collections.Generic;

namespace NorroVel.RemoteConfig
{
    public class MockupRemoteConfigPlatform<TKey> : ARemoteConfigPlatform<TKey> where TKey: Enum
    {
        public override void Initialize(Dictionary<TKey, RemoteConfigValue> defaults)
        {
            base.Initialize(defaults);

            // The static flags stay true afterwards, so these events fire only on the first
            // Initialize, in the order initialize, defaults, cache, fetch.
            IsInitialized = true;
            SettedDefaultValues = true;
            SettedCacheValues = true;
            FetchedAndActivated = true;
        }

        protected override void ConnectNativeRemoteGetters()
        {
            foreach (var defaultsValue in _defaults.Values)
            {
                // Each cast throws InvalidCastException unless the default has that type.
                // IsRemoteValid only calls the getter that matches the default's type, and because
                // the foreach variable is fresh on each iteration, each closure reads its own
                // value.
                defaultsValue.InitializeNative(() => (int?) defaultsValue.DefaultValue,
                    () => (float?) defaultsValue.DefaultValue, () => (string) defaultsValue.DefaultValue,
                    () => (bool?) defaultsValue.DefaultValue);
            }
        }
    }
}
