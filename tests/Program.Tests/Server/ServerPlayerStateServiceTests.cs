/*
 * Loads Ann's hero 1 into a ServerWorld and drives the engine loop frame by frame to see when
 * ServerPlayerStateService writes. TrySave only schedules a write, and the repository's Writes
 * list shows when the timer actually fired. FlushPlayerAsync writes at once and replaces whatever
 * was scheduled.
 */
using System.Threading.Tasks;
using PurrNet;
using Server;
using UnityEngine;
using Xunit;

namespace Program.Tests.Server
{
    // A changed hero is written twenty seconds after the first save request; requests in between ride along with it.
    [Collection("Engine")]
    public class ServerPlayerStateServiceTests
    {
        /// <summary>
        /// At sixty frames to a second, 1200 frames make twenty seconds.
        /// </summary>
        private const int Frames20s = 60 * 20;
        private static readonly PlayerID Ann = new PlayerID(10);
        private readonly ServerWorld _world = new ServerWorld();
        private readonly ServerPlayerState _state;

        public ServerPlayerStateServiceTests()
        {
            _state = _world.Load(Ann, 1);
            // Writes made by loading are cleared so each test counts only its own saves.
            _world.Repository.Writes.Clear();
        }

        private ServerPlayerStateService States => _world.States;

        [Fact]
        public void A_second_save_request_within_the_window_is_folded_into_the_pending_save()
        {
            Assert.True(States.TrySave(Ann, 1));
            EngineLoop.RunFrames(Frames20s / 2);
            // A change made after the first request is still saved, because the single write
            // happens later and reads the state as it is then.
            _state.Status.currentSp = 5;
            Assert.True(States.TrySave(Ann, 1));

            // This lands ten frames short of twenty seconds since the first request, so nothing is
            // written yet; twenty frames more cross the mark.
            EngineLoop.RunFrames(Frames20s / 2 - 10);
            Assert.Empty(_world.Repository.Writes);
            EngineLoop.RunFrames(20);
            Assert.Equal(new[] { "state:1" }, _world.Repository.Writes);
            Assert.Equal(5, _world.Repository.Stored(1).Status.currentSp);

            // The folded second request does not lead to a further write.
            EngineLoop.RunFrames(Frames20s * 2);
            Assert.Single(_world.Repository.Writes);

            // Once the timer has fired, the next request waits anew.
            Assert.True(States.TrySave(Ann, 1));
            EngineLoop.RunFrames(Frames20s + 10);
            Assert.Equal(2, _world.Repository.Writes.Count);
        }

        [Fact]
        public async Task A_flush_writes_at_once_and_takes_the_place_of_the_pending_save()
        {
            Assert.True(States.TrySave(Ann, 1));
            Assert.True(await States.FlushPlayerAsync(Ann, "logout"));
            Assert.Equal(new[] { "state:1" }, _world.Repository.Writes);

            EngineLoop.RunFrames(Frames20s + 60);
            Assert.Single(_world.Repository.Writes);

            _world.Repository.FailWrites = true;
            // A failed write makes the flush return false.
            Assert.False(await States.FlushPlayerAsync(Ann, "logout"));
        }

        [Fact]
        public void Only_the_players_loaded_hero_is_saved_and_a_discarded_state_is_never_written()
        {
            // Hero 2 is not the one Ann loaded, and player 11 has nothing loaded.
            Assert.False(States.TrySave(Ann, 2));
            Assert.False(States.TrySave(new PlayerID(11), 1));

            Assert.True(States.TrySave(Ann, 1));
            // Clearing drops the pending save as well, and afterwards Ann has no state left to
            // save.
            States.ClearRuntimeStateWithoutSave(Ann);
            EngineLoop.RunFrames(Frames20s + 60);
            Assert.Empty(_world.Repository.Writes);
            Assert.False(States.TrySave(Ann, 1));
        }
    }
}
