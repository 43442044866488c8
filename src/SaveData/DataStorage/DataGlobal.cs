/*
 * Serializable save-state models for the action bar and its skill cooldowns, the hero roster,
 * buffs and bag contents. Each progress type builds a fresh state through InitializeDefault. The
 * action bar also has EnsureStructure, which reshapes a loaded layout to the page, slot and
 * cooldown counts that ActionBarLayoutRules checks. Cooldowns pair a persisted start timestamp
 * with an in-memory ready time, and the roster keeps one current hero among those not pending
 * deletion, choosing another whenever that one goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Bag;
using Game.StatusEffects;
using Newtonsoft.Json;
using PurrNet.Packing;

namespace SaveData.DataStorage
{
    [Serializable]
    public sealed class ActionBarSlot : IPurrEquatable<ActionBarSlot>
    {
        public ActionBarEntryType entryType;
        public int entryId;

        /// <summary>
        /// Looser than TryValidate's empty test: here a None type alone, or an id of 0 or below
        /// alone, is enough.
        /// </summary>
        public bool IsEmpty => entryType == ActionBarEntryType.None || entryId <= 0;

        /// <summary>
        /// Writes the None/0 pair, the one form TryValidate skips as empty.
        /// </summary>
        public void Clear()
        {
            entryType = ActionBarEntryType.None;
            entryId = 0;
        }
    }

    [Serializable]
    public sealed class ActionBarPage : IPurrEquatable<ActionBarPage>
    {
        public List<ActionBarSlot> slots = new List<ActionBarSlot>();

        public ActionBarPage()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves the list empty, and EnsureStructure pads such
        /// pages.
        /// </summary>
        public ActionBarPage(int slotCount)
        {
            for (var index = 0; index < slotCount; index++)
            {
                slots.Add(new ActionBarSlot());
            }
        }
    }

    [Serializable]
    public sealed class ActionBarProgress : IDataProgress
    {
        /// <summary>
        /// These make up the only shape TryValidate accepts: 3 pages of 7 slots and 10 cooldown
        /// records.
        /// </summary>
        public const int DefaultPageCount = 3;
        public const int DefaultSlotsPerPage = 7;
        public const int DefaultSkillDelayCount = 10;

        public List<ActionBarPage> pages = new List<ActionBarPage>();
        public List<SkillDelay> skillDelay = new List<SkillDelay>();
        public int activePageIndex;
        public uint revision;

        public void InitializeDefault()
        {
            activePageIndex = 0;
            revision = 1;

            pages = new List<ActionBarPage>(DefaultPageCount);
            for (var pageIndex = 0; pageIndex < DefaultPageCount; pageIndex++)
            {
                pages.Add(new ActionBarPage(DefaultSlotsPerPage));
            }

            skillDelay = new List<SkillDelay>(DefaultSkillDelayCount);
            for (var delayIndex = 0; delayIndex < DefaultSkillDelayCount; delayIndex++)
            {
                skillDelay.Add(new SkillDelay());
            }
        }

        /// <summary>
        /// Repairs the layout in place. Null lists, pages and slots are created, short lists are
        /// padded with empty entries, and long ones are cut from the end, discarding their
        /// contents. Non-positive arguments fall back to the defaults, so EnsureStructure(0, 9)
        /// gives 3 pages of 9 slots. The cooldown list is forced to 10 whatever the arguments,
        /// revision 0 becomes 1, and an out-of-range active page becomes 0.
        /// </summary>
        public void EnsureStructure(int pageCount = DefaultPageCount, int slotsPerPage = DefaultSlotsPerPage)
        {
            if (pages == null)
                pages = new List<ActionBarPage>();
            if (skillDelay == null)
                skillDelay = new List<SkillDelay>();

            if (revision == 0)
                revision = 1;

            pageCount = pageCount > 0 ? pageCount : DefaultPageCount;
            slotsPerPage = slotsPerPage > 0 ? slotsPerPage : DefaultSlotsPerPage;

            while (pages.Count < pageCount)
            {
                pages.Add(new ActionBarPage(slotsPerPage));
            }

            if (pages.Count > pageCount)
            {
                pages.RemoveRange(pageCount, pages.Count - pageCount);
            }

            for (var pageIndex = 0; pageIndex < pages.Count; pageIndex++)
            {
                pages[pageIndex] ??= new ActionBarPage();
                pages[pageIndex].slots ??= new List<ActionBarSlot>();

                while (pages[pageIndex].slots.Count < slotsPerPage)
                {
                    pages[pageIndex].slots.Add(new ActionBarSlot());
                }

                if (pages[pageIndex].slots.Count > slotsPerPage)
                {
                    pages[pageIndex].slots.RemoveRange(
                        slotsPerPage,
                        pages[pageIndex].slots.Count - slotsPerPage);
                }

                for (var slotIndex = 0; slotIndex < pages[pageIndex].slots.Count; slotIndex++)
                {
                    pages[pageIndex].slots[slotIndex] ??= new ActionBarSlot();
                }
            }

            if (activePageIndex < 0 || activePageIndex >= pages.Count)
                activePageIndex = 0;

            while (skillDelay.Count < DefaultSkillDelayCount)
            {
                skillDelay.Add(new SkillDelay());
            }

            if (skillDelay.Count > DefaultSkillDelayCount)
            {
                skillDelay.RemoveRange(DefaultSkillDelayCount, skillDelay.Count - DefaultSkillDelayCount);
            }

            for (var delayIndex = 0; delayIndex < skillDelay.Count; delayIndex++)
            {
                skillDelay[delayIndex] ??= new SkillDelay();
            }
        }
    }

    [Serializable]
    public sealed class SkillDelay : IPurrEquatable<SkillDelay>
    {
        public int skillId;
        public long time;

        /// <summary>
        /// While this is 0, on a new instance or after ClearCooldownConfirmation,
        /// GetRemainingCooldown uses the persisted start time instead.
        /// </summary>
        [NonSerialized]
        private double _confirmedReadyAt;

        /// <summary>
        /// Sets the ready time on the realtime clock and back-computes a start time on the UTC
        /// clock in thousandths of a second. With duration 10, remaining 4 and utcNow 1,000,000,
        /// time becomes 994,000, as if the cooldown began 6 seconds earlier.
        /// </summary>
        public void ConfirmCooldown(float configuredDuration, float remainingSeconds, double realtimeNow, long utcNow)
        {
            _confirmedReadyAt = realtimeNow + Math.Max(0f, remainingSeconds);
            time = utcNow - (long)((configuredDuration - remainingSeconds) * 1000d);
        }

        /// <summary>
        /// Continuing the example without a ready time, utcNow 1,002,000 gives 10 - 8 = 2 seconds.
        /// The result never goes below 0.
        /// </summary>
        public float GetRemainingCooldown(float configuredDuration, double realtimeNow, long utcNow)
        {
            return (float)Math.Max(0d,
                _confirmedReadyAt > 0d ? _confirmedReadyAt - realtimeNow : configuredDuration - (utcNow - time) / 1000d);
        }

        public void ClearCooldownConfirmation()
        {
            _confirmedReadyAt = 0d;
        }
    }

    [Serializable]
    public class HeroProgress : IDataProgress
    {
        public void InitializeDefault()
        {
            Heroes = new List<Hero>(5);
        }

        /// <summary>
        /// Gives -1 when no available hero is flagged current, because unlike GetCurrent it never
        /// picks a fallback.
        /// </summary>
        public int GetIndexCurrent =>
            Heroes.FindIndex(a => IsAvailable(a) && a.isCurrent);

        public int ActiveHeroCount => Heroes.Count(IsAvailable);

        /// <summary>
        /// If no available hero is flagged current, this flags the first available one, so a read
        /// can change state. It returns null when the list is empty or every hero is null or
        /// pending deletion.
        /// </summary>
        public Hero GetCurrent()
        {
            var current = Heroes.Find(a => IsAvailable(a) && a.isCurrent);
            if (current == null)
            {
                current = Heroes.Find(IsAvailable);
                if (current != null)
                {
                    current.isCurrent = true;
                }
            }

            return current;
        }

        /// <summary>
        /// Clears every other hero's flag. An id that is missing or pending deletion leaves no hero
        /// current until GetCurrent runs.
        /// </summary>
        public void SetCurrent(int id)
        {
            foreach (var hero in Heroes.Where(hero => hero != null))
            {
                hero.isCurrent = !hero.isDeletePending && hero.id.Equals(id);
            }
        }

        /// <summary>
        /// id is used as a list position, not matched against hero ids, and out-of-range values
        /// give null.
        /// </summary>
        public Hero Get(int id)
        {
            if (id < 0 || id >= Heroes.Count)
                return null;

            return Heroes[id];
        }

        public void Add(Hero hero)
        {
            Heroes.Add(hero);
        }

        /// <summary>
        /// With no current hero, id 0 is passed and nothing is removed.
        /// </summary>
        public void Remove()
        {
            var current = GetCurrent();
            Remove(current?.id ?? 0);
        }

        public void Remove(int heroId)
        {
            if (heroId <= 0)
            {
                return;
            }

            var hero = Heroes.Find(a => a != null && a.id == heroId);
            if (hero == null)
            {
                return;
            }

            Heroes.Remove(hero);
            // Chooses a new current hero if the removed one held the flag.
            GetCurrent();
        }

        public bool MarkDeletePending(int heroId)
        {
            if (heroId <= 0)
            {
                return false;
            }

            var hero = Heroes.Find(a => a != null && a.id == heroId);
            if (hero == null)
            {
                return false;
            }

            // The hero stays in the list but stops being available, and GetCurrent then promotes
            // another one.
            hero.isDeletePending = true;
            hero.isCurrent = false;
            GetCurrent();
            return true;
        }

        public static bool IsAvailable(Hero hero)
        {
            return hero != null && !hero.isDeletePending;
        }

        public List<Hero> Heroes = new List<Hero>();
    }

    [Serializable]
    public class BuffProgress : IDataProgress
    {
        public double lastSaveTime;
        public List<StatusEffectProgress> playerStatusEffects;

        public void InitializeDefault()
        {
            lastSaveTime = 0.0;
            playerStatusEffects = new List<StatusEffectProgress>();
        }
    }

    [Serializable]
    public class BagProgress : IDataProgress
    {
        public void InitializeDefault()
        {
            bagItem.Clear();
            warehouseItem.Clear();

            // The fresh bag starts with 1,000,000 of the currency item before EnsureBagStorage
            // runs.
            bagItem.Add(new Bag { item_id = BagInventoryHelper.CurrencyItemId, item_amount = 1000000 });
            BagInventoryHelper.EnsureBagStorage(this);
        }

        public Bag GetBag(int id)
        {
            return bagItem.FirstOrDefault(bag => bag.item_id == id);
        }
        
        public Bag GetWarehouse(int id)
        {
            return warehouseItem.FirstOrDefault(bag => bag.item_id == id);
        }
        
        public List<Bag> bagItem = new List<Bag>();
        public List<Bag> warehouseItem = new List<Bag>();
    }
}
