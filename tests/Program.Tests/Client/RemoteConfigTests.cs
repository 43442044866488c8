/*
 * Tests the generic remote-config manager over RemoteKey, starting each test from the defaults in
 * RemoteValues._defaults. Reads come from the initialized config, while the local calls read and
 * write PlayerPrefs under "remote_" plus the key name and fall back to the config value when
 * nothing is stored. A second key enum that is never initialized checks that reads fail before
 * Initialize.
 */
using System;
using System.Collections.Generic;
using Assets.Script.RemoteConfig;
using NorroVel.RemoteConfig;
using UnityEngine;
using Xunit;

namespace Program.Tests.Client
{
    // Remote settings (music, sounds, vibration, consent days) come from the mockup platform's defaults; a value saved locally under remote_<key> overrides them.
    [Collection("Engine")]
    public class RemoteConfigTests : ClientPrefsFolder
    {
        /// <summary>
        /// Static members of a generic class exist once per closed type, so RemoteConfigManager of
        /// this enum has its own state that nothing initializes.
        /// </summary>
        private enum NeverInitializedKey { something }

        public RemoteConfigTests()
        {
            // Runs before every test, so each test reads the same default values.
            RemoteConfigManager<RemoteKey>.Initialize(RemoteValues._defaults);
        }

        [Fact]
        public void The_game_settings_read_their_defaults_once_initialized()
        {
            Assert.True(RemoteConfigManager<RemoteKey>.IsInitialized);
            Assert.True(RemoteConfigManager<RemoteKey>.FetchedAndActivated);
            Assert.Equal(7, RemoteConfigManager<RemoteKey>.GetInt(RemoteKey.cmp_tcf_days));
            Assert.True(RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.music));
            Assert.True(RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.vibration));
        }

        [Fact]
        public void A_local_value_overrides_the_config_and_is_stored_under_remote_key()
        {
            Assert.False(RemoteConfigManager<RemoteKey>.HasLocalKey(RemoteKey.cmp_tcf_days));
            // With no local key stored, the local read falls back to the config value of 7.
            Assert.Equal(7, RemoteConfigManager<RemoteKey>.GetLocalInt(RemoteKey.cmp_tcf_days));

            RemoteConfigManager<RemoteKey>.SetLocalInt(RemoteKey.cmp_tcf_days, 3);
            RemoteConfigManager<RemoteKey>.SetLocalBool(RemoteKey.music, false);

            Assert.Equal(3, RemoteConfigManager<RemoteKey>.GetLocalInt(RemoteKey.cmp_tcf_days));
            Assert.Equal(3, PlayerPrefs.GetInt("remote_cmp_tcf_days"));
            Assert.False(RemoteConfigManager<RemoteKey>.GetLocalBool(RemoteKey.music));
            // Writing a local bool leaves the config read unchanged, so GetBool still sees the
            // default true.
            Assert.True(RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.music));
        }

        [Fact]
        public void Saving_a_value_if_not_saved_freezes_it_once()
        {
            // The first call stores the current value, 7, because no local value exists yet.
            RemoteConfigManager<RemoteKey>.SaveIfNotSavedInt(RemoteKey.cmp_tcf_days);
            Assert.Equal(7, PlayerPrefs.GetInt("remote_cmp_tcf_days"));

            RemoteConfigManager<RemoteKey>.SetLocalInt(RemoteKey.cmp_tcf_days, 5);
            // A local value already exists, so this call keeps 5 and does not write 7 again.
            RemoteConfigManager<RemoteKey>.SaveIfNotSavedInt(RemoteKey.cmp_tcf_days);
            Assert.Equal(5, RemoteConfigManager<RemoteKey>.GetLocalInt(RemoteKey.cmp_tcf_days));
        }

        [Fact]
        public void Reading_a_setting_before_initialization_throws()
        {
            Assert.False(RemoteConfigManager<NeverInitializedKey>.IsInitialized);
            // Assert.Throws matches the exact type, so the manager must throw a plain Exception
            // and not a subclass.
            Assert.Throws<Exception>(() => RemoteConfigManager<NeverInitializedKey>.GetInt(NeverInitializedKey.something));
            Assert.Throws<Exception>(() => RemoteConfigManager<NeverInitializedKey>.GetLocalBool(NeverInitializedKey.something));
        }
    }
}
