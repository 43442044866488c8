/*
 * Tests the action bar layout: its repair to the fixed shape, its local save and reload, and the
 * server checks that name the first broken part. A layout is 3 pages of 7 slots plus a list of 10
 * skill cooldowns, and ActionBarLayoutRules checks it against a set of allowed skill IDs and a
 * filter for allowed item entries. Each test points UNITY_PERSISTENT_DATA_PATH at its own temp
 * folder, so saved layouts never reach other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using SaveData;
using SaveData.DataStorage;
using UnityEngine;
using Xunit;

namespace Program.Tests.Game
{
    // The action bar keeps 3 pages of 7 slots and 10 cooldowns; saved layouts are reshaped, the server drops unknown skills.
    [Collection("Engine")]
    public class ActionBarLayoutTests : IDisposable
    {
        private readonly string _prefsDir = Path.Combine(Path.GetTempPath(), "tg-actionbar-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The skill IDs the hero is allowed; any other skill ID counts as unavailable.
        /// </summary>
        private static readonly HashSet<int> Known = new HashSet<int> { 5, 6 };

        public ActionBarLayoutTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _prefsDir);
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            if (Directory.Exists(_prefsDir))
                Directory.Delete(_prefsDir, true);
        }

        private static ActionBarProgress Bar()
        {
            var bar = new ActionBarProgress();
            // InitializeDefault gives the valid shape: 3 pages of 7 empty slots and 10 cooldowns.
            bar.InitializeDefault();
            return bar;
        }

        private static void Put(ActionBarProgress bar, int page, int slot, ActionBarEntryType type, int id)
        {
            bar.pages[page].slots[slot].entryType = type;
            bar.pages[page].slots[slot].entryId = id;
        }

        private static ActionBarStorage Storage(ActionBarProgress bar)
        {
            var heroes = new HeroProgress();
            heroes.InitializeDefault();
            // The storage load needs a current hero, here ID 7.
            heroes.Add(new Hero { id = 7, isCurrent = true });
            var storage = new ActionBarStorage { ActionBarProgress = bar, HeroProgress = heroes };
            var load = storage.Load();
            // The load finishes only as engine frames run, so frames are pumped until it leaves
            // Pending, with 10 as the limit.
            Assert.True(EngineLoop.RunUntil(() => load.Status != UniTaskStatus.Pending, 10));
            return storage;
        }

        private static string Reason(ActionBarProgress bar)
        {
            // The server allows the item entries it has a handler for, here consumables.
            ActionBarLayoutRules.TryValidate(bar, Known, slot => slot.entryType == ActionBarEntryType.Consumable, out var reason);
            // An empty reason means the layout passed every check.
            return reason;
        }

        [Fact]
        public void A_saved_layout_of_another_shape_loads_back_as_three_pages_of_seven()
        {
            var bar = new ActionBarProgress();
            // Loading with no saved layout still fills the bar, which the Put on page 1 below
            // depends on.
            var storage = Storage(bar);
            Assert.False(storage.HasLocalLayout);
            Put(bar, 1, 2, ActionBarEntryType.Skill, 5);
            bar.activePageIndex = 1;
            bar.pages.RemoveAt(2);
            bar.pages[0].slots.AddRange(new[] { new ActionBarSlot(), new ActionBarSlot() });
            // Removing 6 of the 10 cooldowns leaves 4, so the saved layout has 2 pages, a 9-slot
            // first page and 4 cooldowns.
            bar.skillDelay.RemoveRange(4, 6);
            storage.SaveLocal();

            var loaded = new ActionBarProgress();
            Assert.True(Storage(loaded).HasLocalLayout);
            Assert.Equal(3, loaded.pages.Count);
            Assert.All(loaded.pages, page => Assert.Equal(7, page.slots.Count));
            // The reshape on load keeps the skill in page 1 slot 2 and the active page index of 1.
            Assert.Equal((ActionBarEntryType.Skill, 5, 1), (loaded.pages[1].slots[2].entryType, loaded.pages[1].slots[2].entryId, loaded.activePageIndex));
            Assert.Equal(10, loaded.skillDelay.Count);
            Assert.Equal(string.Empty, Reason(loaded));
        }

        [Fact]
        public void Structure_repair_fills_gaps_trims_extras_and_resets_a_lost_active_page()
        {
            var bar = new ActionBarProgress { pages = null, skillDelay = null, activePageIndex = 5, revision = 0 };
            // Arguments of 0 and 0 give the default shape; a null bar becomes 3 pages of 7 slots
            // with 10 cooldowns, the active page 5 falls back to 0 and revision goes from 0 to 1.
            bar.EnsureStructure(0, 0);
            Assert.Equal((3, 7, 10, 0, 1u), (bar.pages.Count, bar.pages[2].slots.Count, bar.skillDelay.Count, bar.activePageIndex, bar.revision));

            bar.pages[1] = null;
            bar.pages[0].slots[3] = null;
            Put(bar, 2, 6, ActionBarEntryType.Skill, 6);
            // Explicit counts of 2 pages and 6 slots trim page 2 away, with the skill just placed
            // in it, cut each page to 6 slots and replace the null page and null slot.
            bar.EnsureStructure(2, 6);
            Assert.Equal(2, bar.pages.Count);
            Assert.All(bar.pages, page => Assert.Equal(6, page.slots.Count));
            Assert.NotNull(bar.pages[0].slots[3]);
        }

        [Fact]
        public void The_server_clears_skills_the_hero_lacks_and_keeps_everything_else()
        {
            var bar = Bar();
            Put(bar, 0, 0, ActionBarEntryType.Skill, 5);
            Put(bar, 0, 1, ActionBarEntryType.Skill, 99);
            Put(bar, 1, 0, ActionBarEntryType.Consumable, 99);
            bar.skillDelay[3].skillId = 99;
            bar.skillDelay[3].time = 1234;
            // The cooldown check comes before the slot checks, so the bad cooldown is reported and
            // not the unknown skill in slot 0:1.
            Assert.Equal("invalid_cooldown:3", Reason(bar));

            // Clears only entries of type Skill; the consumable with the same ID 99 stays.
            ActionBarLayoutRules.RemoveUnavailableSkillEntries(bar, Known);

            Assert.True(bar.pages[0].slots[1].IsEmpty);
            Assert.Equal((5, 99), (bar.pages[0].slots[0].entryId, bar.pages[1].slots[0].entryId));
            // The cooldown that held skill 99 is reset in place to skill 0 and time 0, so the list
            // keeps its 10 entries.
            Assert.Equal((10, 0, 0L), (bar.skillDelay.Count, bar.skillDelay[3].skillId, bar.skillDelay[3].time));
            Assert.Equal(string.Empty, Reason(bar));
        }

        [Fact]
        public void Validation_names_the_first_broken_part_of_the_layout()
        {
            var bar = Bar();
            bar.pages.RemoveAt(0);
            // Each case starts from a fresh default bar, so exactly one part is broken and the
            // reported reason shows which check caught it.
            Assert.Equal("invalid_page_count", Reason(bar));

            bar = Bar();
            // Index 3 is one past the last of 3 pages.
            bar.activePageIndex = 3;
            Assert.Equal("invalid_active_page", Reason(bar));

            bar = Bar();
            bar.skillDelay.RemoveAt(0);
            Assert.Equal("invalid_cooldown_count", Reason(bar));

            bar = Bar();
            bar.skillDelay[2].time = -1;
            Assert.Equal("invalid_cooldown:2", Reason(bar));

            bar = Bar();
            bar.pages[1].slots.RemoveAt(0);
            Assert.Equal("invalid_slot_count:1", Reason(bar));

            bar = Bar();
            Put(bar, 2, 4, ActionBarEntryType.Skill, 0);
            // A skill entry with ID 0 fails and is reported by page and slot, 2:4.
            Assert.Equal("invalid_entry_id:2:4", Reason(bar));

            bar = Bar();
            Put(bar, 2, 4, ActionBarEntryType.None, 8);
            // An entry of type None that still carries ID 8 fails the item filter; the reason
            // reports 0:8, not the slot position.
            Assert.Equal("entry_not_allowed:0:8", Reason(bar));

            bar = Bar();
            Put(bar, 0, 0, ActionBarEntryType.Skill, 99);
            Assert.Equal("skill_not_allowed:99", Reason(bar));
            // A null set of allowed skills fails the check outright.
            Assert.False(ActionBarLayoutRules.TryValidate(Bar(), null, _ => true, out var missing));
            Assert.Equal("missing_allowed_skills", missing);
        }

        [Fact]
        public void An_entry_may_sit_once_per_type()
        {
            var bar = Bar();
            Put(bar, 0, 0, ActionBarEntryType.Skill, 5);
            Put(bar, 2, 6, ActionBarEntryType.Consumable, 5);
            // The same ID 5 as a skill and as a consumable is allowed, because duplicates are
            // checked within one entry type.
            Assert.Equal(string.Empty, Reason(bar));

            Put(bar, 1, 3, ActionBarEntryType.Skill, 5);
            // A second Skill 5 makes a duplicate, and the reason carries 1:5.
            Assert.Equal("duplicate_entry:1:5", Reason(bar));
        }
    }
}
