/*
 * Tests session counting in SessionManager through its static event, its persisted counter and
 * pause messages sent by the engine loop. Initialize starts session one and stores the number
 * under "session_id_key". A pause and resume starts a new session only if the recorded hide time
 * is more than a minute old. Because the hide time is wall-clock, tests move it back by reflection
 * between the pause and the resume. The session ID is a GUID whose bytes 2 and 3 hold the session
 * number.
 */
using System;
using System.Reflection;
using NorroVel.Session;
using UnityEngine;
using Xunit;

namespace Program.Tests.Client
{
    // The client counts its sessions: one at start-up, and a new one when the app comes back after more than a minute away.
    [Collection("Engine")]
    public class SessionManagerTests : ClientPrefsFolder
    {
        /// <summary>
        /// Counts OnNewSession events raised while this test instance is subscribed.
        /// </summary>
        private int _newSessions;

        public SessionManagerTests()
        {
            SessionManager.OnNewSession += CountNewSession;
        }

        public override void Dispose()
        {
            // The event is static, so the handler is removed before the base cleanup, or later
            // tests would still increment this instance's counter.
            SessionManager.OnNewSession -= CountNewSession;
            base.Dispose();
        }

        private void CountNewSession() => _newSessions++;

        // The bytes 2 and 3 of the session id carry the session number.
        private static int NumberIn(string sessionId)
        {
            byte[] bytes = Guid.Parse(sessionId).ToByteArray();
            // Reads a little-endian 16-bit value, so only the number modulo 65536 survives;
            // session 300 gives bytes[2]=44 and bytes[3]=1, and 1*256+44 = 300.
            return bytes[3] * 256 + bytes[2];
        }

        // The hide time is wall-clock (DateTime.Now), so a long absence is made by moving it back.
        private static void BackdateHideTime(TimeSpan by)
        {
            // Reaches the private singleton and its _hideTime field; this works only after a pause
            // has set HideTime.
            var manager = typeof(SessionManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            typeof(SessionManager).GetField("_hideTime", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(manager, SessionManager.HideTime - by);
        }

        [Fact]
        public void Start_up_counts_a_session_stores_the_count_and_names_it_with_an_id_carrying_the_count()
        {
            SessionManager.Initialize();

            Assert.Equal(1, _newSessions);
            Assert.True(SessionManager.SessionStarted);
            Assert.Equal(SessionManager.SessionNumber, PlayerPrefs.GetInt("session_id_key"));
            Assert.Equal(SessionManager.SessionNumber % 65536, NumberIn(SessionManager.SessionID));
            Assert.True((DateTime.Now - SessionManager.ThisSessionStartTime.Value).Duration() < TimeSpan.FromMinutes(1));

            // A second Initialize must neither raise the event again nor start a new session.
            SessionManager.Initialize();
            Assert.Equal(1, _newSessions);
        }

        [Fact]
        public void A_short_pause_continues_the_session()
        {
            SessionManager.Initialize();
            int number = SessionManager.SessionNumber;
            string id = SessionManager.SessionID;

            EngineLoop.SendApplicationPause(true);
            // Fifty seconds is under the one-minute limit, so the resume continues the current
            // session.
            BackdateHideTime(TimeSpan.FromSeconds(50));
            EngineLoop.SendApplicationPause(false);

            Assert.Equal((number, id, 1), (SessionManager.SessionNumber, SessionManager.SessionID, _newSessions));
        }

        [Fact]
        public void A_pause_over_a_minute_starts_a_new_session_and_keeps_the_previous_start()
        {
            SessionManager.Initialize();
            int number = SessionManager.SessionNumber;
            string id = SessionManager.SessionID;
            DateTime firstStart = SessionManager.ThisSessionStartTime.Value;

            EngineLoop.SendApplicationPause(true);
            // Sixty-one seconds crosses the limit by one second, so the resume starts a new
            // session.
            BackdateHideTime(TimeSpan.FromSeconds(61));
            EngineLoop.SendApplicationPause(false);

            Assert.Equal(2, _newSessions);
            Assert.Equal(number + 1, SessionManager.SessionNumber);
            Assert.Equal(number + 1, PlayerPrefs.GetInt("session_id_key"));
            Assert.NotEqual(id, SessionManager.SessionID);
            Assert.Equal(number + 1, NumberIn(SessionManager.SessionID));
            // The new session keeps the start time of the session it replaced as the previous
            // start.
            Assert.Equal(firstStart, SessionManager.PrevStartDateTime.Value);
        }
    }
}
