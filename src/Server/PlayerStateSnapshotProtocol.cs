/*
 * Converts player progress objects (bag, equipment, status, quests and buffs) into flat snapshot
 * structures stamped with a sequence number, and writes snapshots back into those progress
 * objects. Build methods read progress, skip or zero invalid entries, and clamp wide integers into
 * the narrow snapshot fields. Apply methods clear the target lists and rebuild them from the
 * snapshot, so each apply replaces state rather than merging into it. IsNewer compares sequence
 * numbers so a receiver can discard stale snapshots before applying them. Inventory keeps each
 * item's original list position, which lets the apply side restore gaps between occupied slots.
 */
using System.Collections.Generic;
using Game.Bag;
using Game.Locations;
using Game.Skill.Enum;
using Game.Slot;
using Game.Slot.Enum;
using Game.StatusEffects;
using SaveData.DataStorage;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// 玩家权威状态快照的本地序列号与模型互转边界。
    /// 网络 RPC 只能使用这里生成的 POD 快照；禁止直接传输 SaveData、Bag 或 StatusEffectProgress。
    /// </summary>
    public static class PlayerStateSnapshotProtocol
    {
        /// <summary>
        /// Shared zero-length arrays returned for every empty result, so empty snapshots allocate
        /// nothing and all share one instance per item type.
        /// </summary>
        private static readonly InventorySnapshotItem[] EmptyInventoryItems = System.Array.Empty<InventorySnapshotItem>();
        private static readonly EquipmentSnapshotItem[] EmptyEquipmentItems = System.Array.Empty<EquipmentSnapshotItem>();
        private static readonly SkillLevelSnapshot[] EmptySkillLevels = System.Array.Empty<SkillLevelSnapshot>();
        private static readonly QuestSnapshotItem[] EmptyQuestItems = System.Array.Empty<QuestSnapshotItem>();
        private static readonly BuffSnapshotItem[] EmptyBuffItems = System.Array.Empty<BuffSnapshotItem>();

        /// <summary>
        /// Plain unsigned comparison: incoming 5 over applied 4 is newer, while an equal sequence
        /// is not, so a repeated snapshot counts as stale.
        /// </summary>
        public static bool IsNewer(uint incomingSequence, uint appliedSequence)
        {
            return incomingSequence > appliedSequence;
        }

        /// <summary>
        /// A null progress yields empty bag and warehouse arrays, because BuildInventoryItems
        /// treats a null list as empty.
        /// </summary>
        public static InventorySnapshot BuildInventory(BagProgress progress, uint sequence)
        {
            return new InventorySnapshot
            {
                Sequence = sequence,
                BagItems = BuildInventoryItems(progress?.bagItem),
                WarehouseItems = BuildInventoryItems(progress?.warehouseItem)
            };
        }

        public static EquipmentSnapshot BuildEquipment(SlotProgress progress, uint sequence)
        {
            List<SlotEquipment> source = progress?.slotEquipment;
            // A null progress, a null list and an empty list all produce the shared empty array.
            if (source == null || source.Count == 0)
            {
                return new EquipmentSnapshot { Sequence = sequence, Items = EmptyEquipmentItems };
            }

            EquipmentSnapshotItem[] items = new EquipmentSnapshotItem[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                SlotEquipment slot = source[i];
                // A null slot entry is kept as a zeroed item rather than dropped, so the snapshot
                // has exactly as many items as the source list.
                items[i] = new EquipmentSnapshotItem
                {
                    EquipmentType = slot != null ? (byte)slot.equipmentType : (byte)0,
                    ItemId = slot != null ? slot.item_id : 0
                };
            }

            return new EquipmentSnapshot { Sequence = sequence, Items = items };
        }

        public static StatusSnapshot BuildStatus(PlayerStatusProgress progress, uint sequence)
        {
            // With no progress, only Sequence and an empty skill array are set; every other field
            // keeps its default value.
            if (progress == null)
            {
                return new StatusSnapshot { Sequence = sequence, SkillLevels = EmptySkillLevels };
            }

            // Copies each stat one to one; the location enum is narrowed to a byte, and Apply
            // validates that byte before casting it back.
            return new StatusSnapshot
            {
                Sequence = sequence,
                Level = progress.playerLevel,
                CurrentHp = progress.currentHp,
                MaxHp = progress.currentHpMax,
                CurrentMp = progress.currentMp,
                MaxMp = progress.currentMpMax,
                CurrentExp = progress.currentExp,
                CurrentExpMax = progress.currentExpMax,
                CurrentSp = progress.currentSp,
                Karma = progress.karma,
                PvpKills = progress.pvpKills,
                PkKills = progress.pkKills,
                PvpFlagUntilUnixSeconds = progress.pvpFlagUntilUnixSeconds,
                LevelAtk = progress.levelAtk,
                LevelDef = progress.levelDef,
                LevelAccuracy = progress.levelAccuracy,
                LevelEvasion = progress.levelEvasion,
                LevelCriticalRate = progress.levelCriticalRate,
                LevelAttackSpeed = progress.levelAttackSpeed,
                LevelAttackRange = progress.levelAttackRange,
                LevelMoveSpeed = progress.levelMoveSpeed,
                IsDead = progress.isDead,
                Location = (byte)progress.currentLocation,
                Position = progress.CurrentPosition,
                SkillLevels = BuildSkillLevels(progress)
            };
        }

        public static QuestSnapshot BuildQuest(QuestProgress progress, uint sequence)
        {
            List<QuestProgressData> source = progress?.QuestProgressData;
            if (source == null || source.Count == 0)
            {
                return new QuestSnapshot { Sequence = sequence, Items = EmptyQuestItems };
            }

            QuestSnapshotItem[] items = new QuestSnapshotItem[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                QuestProgressData item = source[i];
                // A null quest entry becomes a zeroed item whose pending step index is -1.
                // Counters are clamped to the snapshot widths: a CurrentEnemyCount of 70000 is
                // sent as 65535, and a negative count is sent as 0.
                items[i] = new QuestSnapshotItem
                {
                    QuestId = item != null ? item.QuestId : 0,
                    CurrentCondition = ClampShort(item != null ? item.CurrentCondition : 0),
                    RewardNpcId = item != null ? item.RewardNpcId : 0,
                    ProgressCondition = item != null && item.ProgressCondition,
                    IsRewarded = item != null && item.IsRewarded,
                    IsComplete = item != null && item.IsComplete,
                    CurrentEnemyCount = ClampUShort(item != null ? item.CurrentEnemyCount : 0),
                    CurrentItemCount = ClampUShort(item != null ? item.CurrentItemCount : 0),
                    PendingStepRewardConditionIndex = ClampShort(item != null
                        ? item.PendingStepRewardConditionIndex
                        : -1)
                };
            }

            return new QuestSnapshot { Sequence = sequence, Items = items };
        }

        public static BuffSnapshot BuildBuff(IEnumerable<StatusEffectProgress> progress, uint sequence)
        {
            if (progress == null)
            {
                return new BuffSnapshot { Sequence = sequence, Items = EmptyBuffItems };
            }

            List<BuffSnapshotItem> items = new List<BuffSnapshotItem>();
            // Null effects are skipped, so the item count can be lower than the source count.
            // Stacks and max stacks are clamped to 0..255, so 300 stacks are sent as 255.
            foreach (StatusEffectProgress effect in progress)
            {
                if (effect == null)
                {
                    continue;
                }

                items.Add(new BuffSnapshotItem
                {
                    EffectId = effect.effectId,
                    SourceSkillId = effect.sourceSkillId,
                    EffectType = (byte)effect.effectType,
                    TargetType = (byte)effect.targetType,
                    StackMode = (byte)effect.stackMode,
                    AddAttribute = (byte)effect.addAttribute,
                    ValueSkillType = (byte)effect.valueSkillType,
                    Magnitude = effect.magnitude,
                    RemainingDuration = effect.remainingDuration,
                    TickInterval = effect.tickInterval,
                    Stacks = ClampByte(effect.stacks),
                    MaxStacks = ClampByte(effect.maxStacks),
                    CanRefreshDuration = effect.canRefreshDuration,
                    IsSystemEffect = effect.isSystemEffect,
                    SourceInstanceId = effect.sourceInstanceId
                });
            }

            // If every effect was null, the shared empty array is returned instead of a new
            // zero-length one.
            return new BuffSnapshot
            {
                Sequence = sequence,
                Items = items.Count == 0 ? EmptyBuffItems : items.ToArray()
            };
        }

        public static void Apply(InventorySnapshot snapshot, BagProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            // Missing lists are created first so ApplyInventoryItems always receives a non-null
            // target that it can clear and refill.
            progress.bagItem ??= new List<Game.Bag.Bag>();
            progress.warehouseItem ??= new List<Game.Bag.Bag>();
            ApplyInventoryItems(snapshot.BagItems, progress.bagItem);
            ApplyInventoryItems(snapshot.WarehouseItems, progress.warehouseItem);
        }

        public static void Apply(EquipmentSnapshot snapshot, SlotProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            progress.slotEquipment ??= new List<SlotEquipment>();
            // Existing equipment is discarded before the snapshot is copied in, so a null Items
            // array leaves the equipment list empty.
            progress.slotEquipment.Clear();
            EquipmentSnapshotItem[] items = snapshot.Items;
            if (items == null)
            {
                return;
            }

            for (int i = 0; i < items.Length; i++)
            {
                progress.slotEquipment.Add(new SlotEquipment
                {
                    equipmentType = (EquipmentType)items[i].EquipmentType,
                    item_id = items[i].ItemId
                });
            }
        }

        /// <summary>
        /// Builds a fixed 12-entry id array indexed by EquipmentType minus one, without touching
        /// any progress object; unfilled entries stay 0.
        /// </summary>
        public static int[] ToEquipmentItemIds(EquipmentSnapshot snapshot)
        {
            int[] itemIds = new int[12];
            EquipmentSnapshotItem[] snapshotItems = snapshot.Items;
            if (snapshotItems == null)
            {
                return itemIds;
            }

            for (int i = 0; i < snapshotItems.Length; i++)
            {
                // EquipmentType 1 lands at index 0 and type 12 at index 11. Type 0, which
                // BuildEquipment writes for null slots, gives -1 and is dropped, as is any type
                // above 12. A later item with the same type overwrites an earlier one.
                int slotIndex = snapshotItems[i].EquipmentType - 1;
                if (slotIndex >= 0 && slotIndex < itemIds.Length)
                {
                    itemIds[slotIndex] = snapshotItems[i].ItemId;
                }
            }

            return itemIds;
        }

        public static void Apply(StatusSnapshot snapshot, PlayerStatusProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            progress.playerLevel = snapshot.Level;
            progress.currentHp = snapshot.CurrentHp;
            progress.currentHpMax = snapshot.MaxHp;
            progress.currentMp = snapshot.CurrentMp;
            progress.currentMpMax = snapshot.MaxMp;
            progress.currentExp = snapshot.CurrentExp;
            progress.currentExpMax = snapshot.CurrentExpMax;
            progress.currentSp = snapshot.CurrentSp;
            progress.karma = snapshot.Karma;
            progress.pvpKills = snapshot.PvpKills;
            progress.pkKills = snapshot.PkKills;
            progress.pvpFlagUntilUnixSeconds = snapshot.PvpFlagUntilUnixSeconds;
            progress.levelAtk = snapshot.LevelAtk;
            progress.levelDef = snapshot.LevelDef;
            progress.levelAccuracy = snapshot.LevelAccuracy;
            progress.levelEvasion = snapshot.LevelEvasion;
            progress.levelCriticalRate = snapshot.LevelCriticalRate;
            progress.levelAttackSpeed = snapshot.LevelAttackSpeed;
            progress.levelAttackRange = snapshot.LevelAttackRange;
            progress.levelMoveSpeed = snapshot.LevelMoveSpeed;
            progress.isDead = snapshot.IsDead;
            // The byte is accepted only if it names a defined LocationsType value; any other byte
            // falls back to the enum's default value, so no undefined enum is stored.
            progress.currentLocation = System.Enum.IsDefined(typeof(LocationsType), (int)snapshot.Location)
                ? (LocationsType)snapshot.Location
                : default(LocationsType);
            progress.CurrentPosition = snapshot.Position;
            progress.skillLevels ??= new List<SkillLevelProgress>();
            progress.learnedSkillIds ??= new List<int>();
            // Both skill lists are cleared before refilling so the progress mirrors the snapshot
            // exactly; with a null SkillLevels array, the player ends with no skills.
            progress.skillLevels.Clear();
            progress.learnedSkillIds.Clear();

            SkillLevelSnapshot[] skillLevels = snapshot.SkillLevels;
            if (skillLevels == null)
            {
                return;
            }

            for (int i = 0; i < skillLevels.Length; i++)
            {
                // Entries with a non-positive id or level are skipped, matching the filter that
                // BuildSkillLevels applies on the sending side.
                if (skillLevels[i].SkillId <= 0 || skillLevels[i].Level <= 0)
                {
                    continue;
                }

                progress.skillLevels.Add(new SkillLevelProgress
                {
                    skillId = skillLevels[i].SkillId,
                    level = skillLevels[i].Level
                });
                // learnedSkillIds is rebuilt from the same accepted entries, so it holds one id
                // per stored skill level, in the same order.
                progress.learnedSkillIds.Add(skillLevels[i].SkillId);
            }
        }

        public static void Apply(QuestSnapshot snapshot, QuestProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            progress.QuestProgressData ??= new List<QuestProgressData>();
            // Replaces the whole quest list, so quests absent from the snapshot are removed rather
            // than kept.
            progress.QuestProgressData.Clear();
            QuestSnapshotItem[] items = snapshot.Items;
            if (items == null)
            {
                return;
            }

            for (int i = 0; i < items.Length; i++)
            {
                progress.QuestProgressData.Add(new QuestProgressData
                {
                    QuestId = items[i].QuestId,
                    CurrentCondition = items[i].CurrentCondition,
                    RewardNpcId = items[i].RewardNpcId,
                    ProgressCondition = items[i].ProgressCondition,
                    IsRewarded = items[i].IsRewarded,
                    IsComplete = items[i].IsComplete,
                    CurrentEnemyCount = items[i].CurrentEnemyCount,
                    CurrentItemCount = items[i].CurrentItemCount,
                    PendingStepRewardConditionIndex = items[i].PendingStepRewardConditionIndex
                });
            }
        }

        public static void Apply(BuffSnapshot snapshot, BuffProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            progress.playerStatusEffects ??= new List<StatusEffectProgress>();
            // Every current effect is dropped and replaced by the snapshot's effects; a null Items
            // array leaves the player with none.
            progress.playerStatusEffects.Clear();
            BuffSnapshotItem[] items = snapshot.Items;
            if (items == null)
            {
                return;
            }

            for (int i = 0; i < items.Length; i++)
            {
                // Every effect built from a snapshot is marked isVisualOnly, and a null EffectId
                // becomes an empty string so later code always sees a non-null id.
                progress.playerStatusEffects.Add(new StatusEffectProgress
                {
                    effectId = items[i].EffectId ?? string.Empty,
                    sourceSkillId = items[i].SourceSkillId,
                    effectType = (StatusEffectType)items[i].EffectType,
                    targetType = (StatusEffectTargetType)items[i].TargetType,
                    stackMode = (StatusEffectStackMode)items[i].StackMode,
                    addAttribute = (AddAttribute)items[i].AddAttribute,
                    valueSkillType = (ValueSkillType)items[i].ValueSkillType,
                    magnitude = items[i].Magnitude,
                    remainingDuration = items[i].RemainingDuration,
                    tickInterval = items[i].TickInterval,
                    stacks = items[i].Stacks,
                    maxStacks = items[i].MaxStacks,
                    canRefreshDuration = items[i].CanRefreshDuration,
                    isVisualOnly = true,
                    isSystemEffect = items[i].IsSystemEffect,
                    sourceInstanceId = items[i].SourceInstanceId
                });
            }
        }

        /// <summary>
        /// Produces the same effect objects as the buff Apply, but in a new array, leaving any
        /// BuffProgress untouched; null or empty input returns an empty array.
        /// </summary>
        public static StatusEffectProgress[] ToStatusEffectProgressArray(BuffSnapshot snapshot)
        {
            BuffSnapshotItem[] items = snapshot.Items;
            if (items == null || items.Length == 0)
            {
                return System.Array.Empty<StatusEffectProgress>();
            }

            StatusEffectProgress[] progress = new StatusEffectProgress[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                progress[i] = new StatusEffectProgress
                {
                    effectId = items[i].EffectId ?? string.Empty,
                    sourceSkillId = items[i].SourceSkillId,
                    effectType = (StatusEffectType)items[i].EffectType,
                    targetType = (StatusEffectTargetType)items[i].TargetType,
                    stackMode = (StatusEffectStackMode)items[i].StackMode,
                    addAttribute = (AddAttribute)items[i].AddAttribute,
                    valueSkillType = (ValueSkillType)items[i].ValueSkillType,
                    magnitude = items[i].Magnitude,
                    remainingDuration = items[i].RemainingDuration,
                    tickInterval = items[i].TickInterval,
                    stacks = items[i].Stacks,
                    maxStacks = items[i].MaxStacks,
                    canRefreshDuration = items[i].CanRefreshDuration,
                    isVisualOnly = true,
                    isSystemEffect = items[i].IsSystemEffect,
                    sourceInstanceId = items[i].SourceInstanceId
                };
            }

            return progress;
        }

        private static InventorySnapshotItem[] BuildInventoryItems(IReadOnlyList<Game.Bag.Bag> source)
        {
            if (source == null || source.Count == 0)
            {
                return EmptyInventoryItems;
            }

            List<InventorySnapshotItem> items = new List<InventorySnapshotItem>(source.Count);
            for (int i = 0; i < source.Count; i++)
            {
                Game.Bag.Bag item = source[i];
                // Null slots and slots whose item_id or item_amount is not above zero are left
                // out, but the loop index still advances. SlotIndex therefore keeps each item's
                // original position: a bag of [A, empty, B] sends A at slot 0 and B at slot 2.
                if (item == null || item.item_id <= 0 || item.item_amount <= 0)
                {
                    continue;
                }

                // Slot positions above 65535 are clamped to 65535, and the bottle type is widened
                // to int for the snapshot.
                items.Add(new InventorySnapshotItem
                {
                    SlotIndex = ClampUShort(i),
                    ItemId = item.item_id,
                    Amount = item.item_amount,
                    EquipmentType = (byte)item.equipmentType,
                    BottleType = (int)item.typeBottle
                });
            }

            return items.Count == 0 ? EmptyInventoryItems : items.ToArray();
        }

        /// <summary>
        /// Only called with a non-null progress; null entries and non-positive ids or levels are
        /// skipped, and levels are clamped into the ushort range.
        /// </summary>
        private static SkillLevelSnapshot[] BuildSkillLevels(PlayerStatusProgress progress)
        {
            if (progress.skillLevels == null || progress.skillLevels.Count == 0)
            {
                return EmptySkillLevels;
            }

            List<SkillLevelSnapshot> items = new List<SkillLevelSnapshot>(progress.skillLevels.Count);
            for (int i = 0; i < progress.skillLevels.Count; i++)
            {
                SkillLevelProgress skill = progress.skillLevels[i];
                if (skill == null || skill.skillId <= 0 || skill.level <= 0)
                {
                    continue;
                }

                items.Add(new SkillLevelSnapshot
                {
                    SkillId = skill.skillId,
                    Level = ClampUShort(skill.level)
                });
            }

            return items.Count == 0 ? EmptySkillLevels : items.ToArray();
        }

        private static void ApplyInventoryItems(InventorySnapshotItem[] source, List<Game.Bag.Bag> target)
        {
            // The target is emptied first, so slots absent from the snapshot come back as blank
            // Bag objects, and the rebuilt list ends at the highest slot index sent.
            target.Clear();
            if (source == null)
            {
                return;
            }

            for (int i = 0; i < source.Length; i++)
            {
                int slotIndex = source[i].SlotIndex;
                // Pads with blank bags up to and including the slot index. With an empty target
                // and SlotIndex 3, it adds four bags, and index 3 is then replaced below; this
                // restores the gaps left by BuildInventoryItems.
                if (slotIndex >= target.Count)
                {
                    for (int fill = target.Count; fill <= slotIndex; fill++)
                    {
                        target.Add(new Game.Bag.Bag());
                    }
                }

                // isItem follows the id, and isEquip is always reset to false because the snapshot
                // carries no equipped flag.
                target[slotIndex] = new Game.Bag.Bag
                {
                    item_id = source[i].ItemId,
                    item_amount = source[i].Amount,
                    equipmentType = (EquipmentType)source[i].EquipmentType,
                    typeBottle = (BottleType)source[i].BottleType,
                    isItem = source[i].ItemId > 0,
                    isEquip = false
                };
            }
        }

        private static byte ClampByte(int value)
        {
            // Saturates instead of wrapping: 300 becomes 255 and -2 becomes 0.
            return (byte)Mathf.Clamp(value, 0, 255);
        }

        private static ushort ClampUShort(int value)
        {
            return (ushort)Mathf.Clamp(value, 0, 65535);
        }

        private static short ClampShort(int value)
        {
            // Keeps the sign: 40000 becomes 32767 and -40000 becomes -32768, so the -1 pending
            // quest index survives the conversion.
            return (short)Mathf.Clamp(value, short.MinValue, short.MaxValue);
        }
    }
}
