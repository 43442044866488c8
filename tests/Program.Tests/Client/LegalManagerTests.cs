using System;
using NorroVel.Legal;
using UnityEngine;
using Xunit;

namespace Program.Tests.Client
{
    // Start-up asks the legal manager about GDPR; with the no-GDPR platform the dialog is never shown and start-up goes on at once with the stored acceptance.
    [Collection("Engine")]
    public class LegalManagerTests : ClientPrefsFolder
    {
        private const string GameGdprKey = "gdpr_accept_value";

        private (bool shown, bool? accepted) RunStartUpCheck()
        {
            bool shown = false;
            bool? accepted = null;
            LegalManager.Initialize(null, null, false, () => 7, GameGdprKey, () => shown = true, value => accepted = value);
            return (shown, accepted);
        }

        [Fact]
        public void Start_up_goes_on_at_once_without_showing_the_dialog()
        {
            var (shown, accepted) = RunStartUpCheck();

            Assert.False(shown);
            Assert.Equal(false, accepted);
            Assert.False(LegalManager.IsConsentNeed);
            Assert.False(LegalManager.IsConsentRegion);
        }

        [Fact]
        public void An_acceptance_stored_under_the_games_key_is_reported()
        {
            PlayerPrefs.SetInt(GameGdprKey, 1);

            Assert.Equal((false, (bool?)true), RunStartUpCheck());
        }
    }
}
