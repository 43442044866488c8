/*
 * Tests MainTimer's keyed callbacks by pumping engine frames and checking when, and how often,
 * each callback fires. Game-time waits are measured in scaled time and pause while Time.timeScale
 * is zero, while realtime waits keep running. The constructor resets the loop and time scale
 * because both are global and shared with other tests.
 */
using NorroVel.Tools;
using UnityEngine;
using Xunit;

namespace Program.Tests.Client
{
    // The main timer calls a callback once its wait has passed in game time; waiting again under the same key replaces the earlier wait.
    [Collection("Engine")]
    public class MainTimerTests
    {
        public MainTimerTests()
        {
            EngineLoop.Reset();
            Time.timeScale = 1f;
        }

        [Fact]
        public void A_callback_runs_once_after_its_wait()
        {
            int calls = 0;
            MainTimer.WaitAndCall("ta-wait-once", 0.5f, () => calls++);

            // The frame counts bracket the 0.5 s wait: 25 frames fall short of it and 35 pass it.
            EngineLoop.RunFrames(25);
            Assert.Equal(0, calls);

            EngineLoop.RunFrames(10);
            Assert.Equal(1, calls);

            // Sixty more frames prove the callback is removed after it fires once.
            EngineLoop.RunFrames(60);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void Waiting_again_under_the_same_key_replaces_the_earlier_callback()
        {
            string called = null;
            MainTimer.WaitAndCall("ta-wait-replace", 0.2f, () => called += "first");
            MainTimer.WaitAndCall("ta-wait-replace", 0.5f, () => called += "second");

            // By now the 0.2 s wait would have run "first", so a null here shows the second call
            // replaced it.
            EngineLoop.RunFrames(20);
            Assert.Null(called);

            EngineLoop.RunFrames(20);
            Assert.Equal("second", called);
        }

        [Fact]
        public void A_scaled_wait_holds_while_time_is_stopped_but_a_realtime_wait_runs()
        {
            bool scaled = false, realtime = false;
            MainTimer.WaitAndCall("ta-wait-scaled", 0.2f, () => scaled = true);
            MainTimer.WaitRealtimeAndCall("ta-wait-realtime", 0.2f, () => realtime = true);

            Time.timeScale = 0f;
            // The finally restores the time scale even if an assert fails, so later tests do not
            // inherit stopped time.
            try
            {
                EngineLoop.RunFrames(30);
                Assert.True(realtime);
                Assert.False(scaled);
            }
            finally
            {
                Time.timeScale = 1f;
            }

            EngineLoop.RunFrames(30);
            Assert.True(scaled);
        }
    }
}
