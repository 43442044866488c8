/*
 * Keeps a saved action bar in line with the skills a player may use. RemoveUnavailableSkillEntries
 * works in place and clears bar slots and cooldown records that name skills outside an allowed
 * set. TryValidate checks the whole layout against the fixed counts in ActionBarProgress and
 * reports the first failure as a short reason code. The clearing step writes only values the
 * checker accepts (a None slot with id 0, a cooldown with id and time 0), so a bar cleaned first
 * no longer fails on a disallowed skill id.
 */
using System;
using System.Collections.Generic;

namespace SaveData.DataStorage
{
    public static class ActionBarLayoutRules
    {
        /// <summary>
        /// A null bar, page list or allowed set leaves everything untouched. Null pages and slots
        /// are skipped, not created, and skill slots with id 0 or below are left as they are.
        /// </summary>
        public static void RemoveUnavailableSkillEntries(
            ActionBarProgress actionBar,
            ISet<int> allowedSkillIds)
        {
            var pages = actionBar?.pages;
            if (pages == null || allowedSkillIds == null)
            {
                return;
            }

            for (var pageIndex = 0; pageIndex < pages.Count; pageIndex++)
            {
                var slots = pages[pageIndex]?.slots;
                if (slots == null)
                {
                    continue;
                }

                for (var slotIndex = 0; slotIndex < slots.Count; slotIndex++)
                {
                    var slot = slots[slotIndex];
                    if (slot != null &&
                        slot.entryType == ActionBarEntryType.Skill &&
                        slot.entryId > 0 &&
                        !allowedSkillIds.Contains(slot.entryId))
                    {
                        slot.Clear();
                    }
                }
            }

            if (actionBar.skillDelay == null)
            {
                return;
            }

            // Records are zeroed rather than removed, so the list keeps the exact length
            // TryValidate requires.
            for (var index = 0; index < actionBar.skillDelay.Count; index++)
            {
                var delay = actionBar.skillDelay[index];
                if (delay != null &&
                    delay.skillId > 0 &&
                    !allowedSkillIds.Contains(delay.skillId))
                {
                    delay.skillId = 0;
                    delay.time = 0;
                }
            }
        }

        public static bool IsValid(
            ActionBarProgress actionBar,
            ISet<int> allowedSkillIds,
            Func<ActionBarSlot, bool> isNonSkillEntryAllowed)
        {
            return TryValidate(actionBar, allowedSkillIds, isNonSkillEntryAllowed, out _);
        }

        /// <summary>
        /// Stops at the first failure. It checks page count, active page, cooldown count and the
        /// allowed set, then each cooldown, then each slot page by page. Reasons carry indexes,
        /// such as null_slot:0:4 for page 0, slot 4, and success leaves reason empty.
        /// </summary>
        public static bool TryValidate(
            ActionBarProgress actionBar,
            ISet<int> allowedSkillIds,
            Func<ActionBarSlot, bool> isNonSkillEntryAllowed,
            out string reason)
        {
            if (actionBar?.pages == null || actionBar.pages.Count != ActionBarProgress.DefaultPageCount)
            {
                reason = "invalid_page_count";
                return false;
            }

            if (actionBar.activePageIndex < 0 || actionBar.activePageIndex >= ActionBarProgress.DefaultPageCount)
            {
                reason = "invalid_active_page";
                return false;
            }

            if (actionBar.skillDelay == null || actionBar.skillDelay.Count != ActionBarProgress.DefaultSkillDelayCount)
            {
                reason = "invalid_cooldown_count";
                return false;
            }

            if (allowedSkillIds == null)
            {
                reason = "missing_allowed_skills";
                return false;
            }

            // Skill id 0 marks an unused cooldown that needs no permission. Negative values, or a
            // positive id outside the set, fail.
            for (var index = 0; index < actionBar.skillDelay.Count; index++)
            {
                var delay = actionBar.skillDelay[index];
                if (delay == null ||
                    delay.skillId < 0 ||
                    delay.time < 0 ||
                    (delay.skillId > 0 && !allowedSkillIds.Contains(delay.skillId)))
                {
                    reason = $"invalid_cooldown:{index}";
                    return false;
                }
            }

            var occupiedEntries = new HashSet<long>();
            for (var pageIndex = 0; pageIndex < ActionBarProgress.DefaultPageCount; pageIndex++)
            {
                var slots = actionBar.pages[pageIndex]?.slots;
                if (slots == null || slots.Count != ActionBarProgress.DefaultSlotsPerPage)
                {
                    reason = $"invalid_slot_count:{pageIndex}";
                    return false;
                }

                for (var slotIndex = 0; slotIndex < slots.Count; slotIndex++)
                {
                    var slot = slots[slotIndex];
                    if (slot == null)
                    {
                        reason = $"null_slot:{pageIndex}:{slotIndex}";
                        return false;
                    }

                    // Only the exact None/0 pair counts as empty, so a None slot with a positive
                    // id still goes through the checks below.
                    if (slot.entryType == ActionBarEntryType.None && slot.entryId == 0)
                    {
                        continue;
                    }

                    if (slot.entryId <= 0)
                    {
                        reason = $"invalid_entry_id:{pageIndex}:{slotIndex}";
                        return false;
                    }

                    // The type goes in the high 32 bits and the id in the low 32, so one set finds
                    // repeats across all pages. Skill 5 on page 0 and on page 2 collides, while id
                    // 5 under another entry type makes a different key.
                    long entryKey = ((long)slot.entryType << 32) | (uint)slot.entryId;
                    if (!occupiedEntries.Add(entryKey))
                    {
                        reason = $"duplicate_entry:{(int)slot.entryType}:{slot.entryId}";
                        return false;
                    }

                    // Duplicates are reported before permission. Non-skill entries need the
                    // caller's predicate, and when none is given every such entry fails.
                    if (slot.entryType == ActionBarEntryType.Skill)
                    {
                        if (!allowedSkillIds.Contains(slot.entryId))
                        {
                            reason = $"skill_not_allowed:{slot.entryId}";
                            return false;
                        }
                    }
                    else if (isNonSkillEntryAllowed == null || !isNonSkillEntryAllowed(slot))
                    {
                        reason = $"entry_not_allowed:{(int)slot.entryType}:{slot.entryId}";
                        return false;
                    }
                }
            }

            reason = string.Empty;
            return true;
        }
    }
}
