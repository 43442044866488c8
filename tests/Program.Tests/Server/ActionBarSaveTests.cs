/*
 * Tests how the server checks an action bar layout a client sends, keeps it under a new revision
 * and writes it to storage with the hero. Each test creates a hero row in the cloud player
 * repository, spawns that hero and holds the server state that keeps the current layout. The save
 * request returns true even when the layout is refused. So the tests judge the outcome by the
 * stored slot and revision, never by that return value. A last test checks the handler registry
 * that decides which entry types a slot can hold.
 */
using Program.Tests.Authentication;
using Program.Tests.Persistence;
using PurrNet;
using SaveData.DataStorage;
using Server;
using Server.Persistence;
using UnityEngine;
using Xunit;

namespace Program.Tests.Server
{
    // A hero's action bar layout is checked on the server, kept with a new revision and saved with the hero.
    [Collection("Engine")]
    public class ActionBarSaveTests
    {
        private const int Potion = 3001;
        private static readonly PlayerID Ann = new PlayerID(10);
        private readonly ServerWorld _world;
        private readonly CloudServerPlayerRepository _store;
        private readonly int _heroId;
        private readonly HeroIdentity _hero;
        private readonly ServerPlayerState _state;

        public ActionBarSaveTests()
        {
            _ = PlayerDatabase.ConnectionString;
            _store = new CloudServerPlayerRepository();
            _world = new ServerWorld(store: _store);
            // The hero is created in the store first, so that the save writes to a real hero row.
            _heroId = PlayerDatabase.CreateHero(_store, ServerWorld.Account);
            _hero = _world.Spawn(Ann, _heroId, "Ann");
            Assert.True(_world.States.TryGet(Ann, out _state));
        }

        /// <summary>
        /// A default layout with one entry in page 1, slot 3. It holds the potion at revision 1
        /// unless told otherwise.
        /// </summary>
        private ActionBarProgress Bar(ActionBarEntryType type = ActionBarEntryType.Consumable, int id = Potion, uint revision = 1)
        {
            var bar = new ActionBarProgress();
            bar.InitializeDefault();
            bar.revision = revision;
            bar.pages[1].slots[3].entryType = type;
            bar.pages[1].slots[3].entryId = id;
            return bar;
        }

        /// <summary>
        /// The slot as the server holds it, not as it was sent.
        /// </summary>
        private ActionBarSlot Saved => _state.ActionBar.pages[1].slots[3];

        [Fact]
        public void A_valid_layout_is_kept_with_the_next_revision_and_saved_with_the_hero()
        {
            // A layout sent at revision 1 is kept as revision 2, one above the revision it was
            // made against.
            Assert.True(_hero.TryRequestActionBarSave(Bar()));

            Assert.Equal((ActionBarEntryType.Consumable, Potion, 2u), (Saved.entryType, Saved.entryId, _state.ActionBar.revision));
            // About 20 s of frames plus a margin, then up to 10 s of wall-clock polling until the
            // stored revision reads 2.
            EngineLoop.RunFrames(60 * 20 + 10);
            // The write goes to MariaDB as the twentieth second passes; it is read back once done.
            ActionBarProgress Stored() => LocalAuthServer.Await(_store.LoadHeroStateAsync(ServerWorld.Account, _heroId)).ActionBar;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (Stored().revision != 2 && clock.Elapsed.TotalSeconds < 10)
                EngineLoop.RunFrame();
            Assert.Equal((Potion, 2u), (Stored().pages[1].slots[3].entryId, Stored().revision));
        }

        [Fact]
        public void A_layout_from_an_older_revision_or_of_another_shape_is_refused()
        {
            // Revision 0 is older than the server's 1 and leaves nothing changed. The next layout,
            // at revision 1 with entry 77, is kept as revision 2.
            Assert.True(_hero.TryRequestActionBarSave(Bar(revision: 0)));
            Assert.True(_hero.TryRequestActionBarSave(Bar(id: 77, revision: 1)));
            Assert.Equal((77, 2u), (Saved.entryId, _state.ActionBar.revision));

            // Revision 1 is now stale. A layout missing a page and one with the potion in two
            // slots are also refused, so slot 3 still holds 77 at revision 2.
            Assert.True(_hero.TryRequestActionBarSave(Bar(revision: 1)));
            var twoPages = Bar(revision: 2);
            twoPages.pages.RemoveAt(2);
            Assert.True(_hero.TryRequestActionBarSave(twoPages));
            var duplicate = Bar(revision: 2);
            duplicate.pages[0].slots[0].entryType = ActionBarEntryType.Consumable;
            duplicate.pages[0].slots[0].entryId = Potion;
            Assert.True(_hero.TryRequestActionBarSave(duplicate));

            Assert.Equal((77, 2u), (Saved.entryId, _state.ActionBar.revision));
        }

        [Fact]
        public void Skills_the_hero_has_not_learned_are_dropped_and_entries_without_a_server_handler_refused()
        {
            // Skill 5 is not learned, so its slot is emptied, yet the layout is still kept as
            // revision 2.
            Assert.True(_hero.TryRequestActionBarSave(Bar(ActionBarEntryType.Skill, 5)));
            Assert.True(Saved.IsEmpty);
            Assert.Equal(2u, _state.ActionBar.revision);

            // None and an unknown type 9 in the slot are refused outright, and the revision stays
            // at 2.
            Assert.True(_hero.TryRequestActionBarSave(Bar(ActionBarEntryType.None, 5, revision: 2)));
            Assert.True(_hero.TryRequestActionBarSave(Bar((ActionBarEntryType)9, 5, revision: 2)));
            Assert.Equal(2u, _state.ActionBar.revision);

            // Only Consumable has a server handler, and it refuses entry id 0. Skill has none,
            // even though skill entries can be saved, as shown above.
            Assert.True(ActionBarServerEntryHandlerRegistry.TryGet(ActionBarEntryType.Consumable, out var handler));
            Assert.False(handler.CanAssign(new ActionBarSlot { entryType = ActionBarEntryType.Consumable, entryId = 0 }));
            Assert.False(ActionBarServerEntryHandlerRegistry.TryGet(ActionBarEntryType.Skill, out _));
            Assert.False(ActionBarServerEntryHandlerRegistry.TryGet(ActionBarEntryType.None, out _));
            Assert.False(ActionBarServerEntryHandlerRegistry.TryGet((ActionBarEntryType)200, out _));
        }
    }
}
