/*
 * Checks the spatial registry that local chat asks for the players near a sender: each test
 * registers heroes as Unity objects at ground-plane points in a location, then asks the registry
 * for everyone within a radius of one sender. The registry is filled only through AddHero, and the
 * tests move heroes through their transforms. The answer list is passed in and reused across
 * calls, and its order is not relied on, so multi-player answers are sorted by id before
 * comparing.
 */
using System.Collections.Generic;
using Game.Locations;
using PurrNet;
using Server;
using Server.LocationInterest;
using UnityEngine;
using Xunit;

namespace Program.Tests.Server
{
    // Local chat reaches the players whose heroes stand near the sender; the registry answers who they are.
    [Collection("Engine")]
    public class SpatialCellRegistryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty registry.
        /// </summary>
        private readonly SpatialCellRegistry _registry = new SpatialCellRegistry();
        /// <summary>
        /// Keeps each registered hero by player, so a test can move it later through its transform.
        /// </summary>
        private readonly Dictionary<PlayerID, HeroIdentity> _heroes = new Dictionary<PlayerID, HeroIdentity>();

        public SpatialCellRegistryTests()
        {
            // Runs before every test because each test gets its own instance.
            EngineLoop.Reset();
        }

        /// <summary>
        /// Places a new hero at (x, 0, z) and registers it under the given location, which defaults
        /// to TalkingIsland. The returned id is the one the registry answers with.
        /// </summary>
        private PlayerID AddHero(ushort id, float x, float z, LocationsType location = LocationsType.TalkingIsland)
        {
            var hero = new GameObject("Hero" + id).AddComponent<HeroIdentity>();
            hero.transform.position = new Vector3(x, 0f, z);
            var player = new PlayerID(id);
            _registry.RegisterPlayer(player, hero, location);
            _heroes[player] = hero;
            return player;
        }

        [Fact]
        public void Collects_the_players_within_the_radius_on_the_ground_plane_in_the_same_location()
        {
            var sender = AddHero(1, 0f, 0f);
            var near = AddHero(2, 20f, 15f);          // 25 m away, across a cell edge
            AddHero(3, 40f, 0f);                      // too far
            // Stands about 1.4 m from the sender but in another location, so it must be left out.
            AddHero(4, 1f, 1f, LocationsType.GludinIsland);

            var result = new List<PlayerID>();
            // A radius of 30 m takes in the hero 25 m away and excludes the one at 40 m.
            Assert.True(_registry.CollectPlayersWithinRadius(sender, 30f, 10, 10, result));
            // The sender is part of its own answer.
            Assert.Equal(new[] { sender, near }, Sorted(result));
        }

        [Fact]
        public void Too_many_candidates_or_recipients_clear_the_answer_and_report_overflow()
        {
            var sender = AddHero(1, 0f, 0f);
            AddHero(2, 2f, 0f);
            AddHero(3, 4f, 0f);

            var result = new List<PlayerID>();
            // Three heroes fall within 10 m, the sender included. A limit of 2 in either place
            // makes the call return false and leaves the list empty.
            Assert.False(_registry.CollectPlayersWithinRadius(sender, 10f, 2, 10, result));
            Assert.Empty(result);
            Assert.False(_registry.CollectPlayersWithinRadius(sender, 10f, 10, 2, result));
            Assert.Empty(result);
            // Both limits at 3 exactly fit the three heroes, so a limit is reached only when it is
            // exceeded.
            Assert.True(_registry.CollectPlayersWithinRadius(sender, 10f, 3, 3, result));
            Assert.Equal(3, result.Count);
        }

        [Fact]
        public void A_hero_that_moved_is_found_in_its_new_cell_after_a_tick_and_a_removed_one_is_gone()
        {
            var sender = AddHero(1, 0f, 0f);
            var mover = AddHero(2, 100f, 100f);
            var result = new List<PlayerID>();
            // The mover is about 141 m away, so only the sender answers.
            Assert.True(_registry.CollectPlayersWithinRadius(sender, 10f, 10, 10, result));
            Assert.Equal(new[] { sender }, result);

            _heroes[mover].transform.position = new Vector3(3f, 0f, 3f);
            // The registry picks up the new position on Tick, which puts the mover about 4.2 m
            // from the sender.
            _registry.Tick();
            Assert.True(_registry.CollectPlayersWithinRadius(sender, 10f, 10, 10, result));
            Assert.Equal(new[] { sender, mover }, Sorted(result));

            // RemovePlayer returns true for a registered player.
            Assert.True(_registry.RemovePlayer(mover));
            // The list still holds the earlier answer. Getting only the sender back shows that
            // each call replaces the list's contents.
            Assert.True(_registry.CollectPlayersWithinRadius(sender, 10f, 10, 10, result));
            Assert.Equal(new[] { sender }, result);
        }

        private static PlayerID[] Sorted(List<PlayerID> players)
        {
            var copy = players.ToArray();
            // Answers across cells come in no fixed order, so they are sorted by id for exact
            // comparison.
            System.Array.Sort(copy, (a, b) => a.id.CompareTo(b.id));
            return copy;
        }
    }
}
