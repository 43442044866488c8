/*
 * Tests VersionManager's launch records in PlayerPrefs: the install version, the current version
 * and the first-open time. The first Initialize on an empty store writes all three; later calls
 * update only the current version. An old-user flag on a first launch sets the install version one
 * below the running version.
 */
using System;
using NorroVel.Versions;
using UnityEngine;
using Xunit;

namespace Program.Tests.Client
{
    // At each launch the client records the version it was installed with, the version now running and when it was first opened.
    [Collection("Engine")]
    public class VersionManagerTests : ClientPrefsFolder
    {
        [Fact]
        public void The_first_launch_records_install_current_and_first_open_and_an_update_keeps_the_first_two()
        {
            VersionManager.Initialize(3);

            // With nothing stored yet, both the install and the current version take the running
            // version.
            Assert.Equal(3, PlayerPrefs.GetInt("app_version_install"));
            Assert.Equal(3, PlayerPrefs.GetInt("app_version_current"));
            Assert.True(PlayerPrefs.HasKey("first_open_time"));
            Assert.True(VersionManager.IsNewUser);
            DateTime firstOpen = VersionManager.InstallDateTime;
            Assert.True((DateTime.Now - firstOpen).Duration() < TimeSpan.FromMinutes(1));
            string storedFirstOpen = PlayerPrefs.GetString("first_open_time");

            // Initialize with 4 acts as an update launch: only app_version_current changes, and
            // the stored first-open string stays as it was.
            VersionManager.Initialize(4);

            Assert.Equal((3, 4), (VersionManager.VersionInstall, VersionManager.VersionCurrent));
            Assert.Equal(3, PlayerPrefs.GetInt("app_version_install"));
            Assert.Equal(4, PlayerPrefs.GetInt("app_version_current"));
            Assert.Equal(storedFirstOpen, PlayerPrefs.GetString("first_open_time"));
            Assert.Equal(firstOpen, VersionManager.InstallDateTime);
            Assert.False(VersionManager.IsNewUser);
        }

        [Fact]
        public void A_player_marked_as_old_on_first_launch_counts_as_installed_one_version_earlier()
        {
            VersionManager.Initialize(42, isOldUser: true);

            // For 42 the stored install version becomes 41, which marks the player as not new.
            Assert.Equal(41, PlayerPrefs.GetInt("app_version_install"));
            Assert.Equal(42, VersionManager.VersionCurrent);
            Assert.False(VersionManager.IsNewUser);
        }
    }
}
