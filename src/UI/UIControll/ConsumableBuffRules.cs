using System.Collections.Generic;
using Game;
using Game.Slot.Enum;
using Game.StatusEffects;

namespace UI.UIControll
{
    /// <summary>
    /// Centralized bottle/scroll stacking policy.
    ///
    /// Bottles and scrolls are grouped by the buff they give. Within a group a
    /// bottle can only be used when no active effect of the same group has an
    /// equal or higher level; weaker active effects of the same group may be
    /// removed before the stronger one is applied:
    ///   CanApply                == no same-group effect of equal or higher level
    ///   CanApplyAndRemoveWeaker == same check, then weaker same-group effects are removed
    /// </summary>
    public static class ConsumableBuffRules
    {
        /// <summary>
        /// Effective stacking groups for table bottles and the Scroll of Escape.
        /// Bottles in DIFFERENT groups always coexist; bottles in the SAME group
        /// only act as a "stronger overrides weaker" chain.
        /// </summary>
        private enum BottleGroup
        {
            /// <summary>
            /// Group values are only compared for equality, so they just need to differ.
            /// </summary>
            Hp            = 0,  // SmallHp -> BigHp
            Mp            = 1,  // SmallMp -> BigMp
            MoveSpeed     = 2,  // MoveSpeedSmall -> MoveSpeedBig
            Evation       = 3,  // EvationSmall -> EvationBig
            Alacrity      = 4,  // AlacritySmall -> AlacrityBig
            Accuracy      = 5,  // AccuracySmall -> AccuracyBig
            AtkRange      = 6,  // SmallAtkRange -> AtkRange
            OverExp       = 7,  // SmallOverExp -> BigOverExp
            ScrollOfEscape = 8,
            RewardExp     = 9,  // SmallRewardExp -> BigRewardExp
            RewardSp      = 10, // SmallRewardSp -> BigRewardSp
        }

        private class BottleConfig
        {
            /// <summary>
            /// Two bottle types with the same Group and Level block each other, so the two escape
            /// scrolls exclude one another.
            /// </summary>
            public BottleGroup Group;
            // Higher = stronger buff.
            public int Level;
        }

        /// <summary>
        /// Any type missing from this table is never usable, and levels are only compared within
        /// one group.
        /// </summary>
        private static readonly Dictionary<BottleType, BottleConfig> BottleConfigs = new Dictionary<BottleType, BottleConfig>
        {
            // HP family
            { BottleType.SmallHp,          new BottleConfig { Group = BottleGroup.Hp,            Level = 1 } },
            { BottleType.MidHp,            new BottleConfig { Group = BottleGroup.Hp,            Level = 2 } },
            { BottleType.BigHp,            new BottleConfig { Group = BottleGroup.Hp,            Level = 3 } },

            // MP family
            { BottleType.SmallMp,          new BottleConfig { Group = BottleGroup.Mp,            Level = 1 } },
            { BottleType.MidMp,            new BottleConfig { Group = BottleGroup.Mp,            Level = 2 } },
            { BottleType.BigMp,            new BottleConfig { Group = BottleGroup.Mp,            Level = 3 } },

            // Movement-Speed family (Small / Mid / Big)
            { BottleType.MoveSpeedSmall,   new BottleConfig { Group = BottleGroup.MoveSpeed,     Level = 1 } },
            { BottleType.MoveSpeed,        new BottleConfig { Group = BottleGroup.MoveSpeed,     Level = 2 } },
            { BottleType.MoveSpeedBig,     new BottleConfig { Group = BottleGroup.MoveSpeed,     Level = 3 } },

            // Evasion family
            { BottleType.EvationSmall,     new BottleConfig { Group = BottleGroup.Evation,        Level = 1 } },
            { BottleType.Evation,          new BottleConfig { Group = BottleGroup.Evation,        Level = 2 } },
            { BottleType.EvationBig,       new BottleConfig { Group = BottleGroup.Evation,        Level = 3 } },

            // Alacrity family
            { BottleType.AlacritySmall,    new BottleConfig { Group = BottleGroup.Alacrity,       Level = 1 } },
            { BottleType.Alacrity,         new BottleConfig { Group = BottleGroup.Alacrity,       Level = 2 } },
            { BottleType.AlacrityBig,      new BottleConfig { Group = BottleGroup.Alacrity,       Level = 3 } },

            // Accuracy family
            { BottleType.AccuracySmall,    new BottleConfig { Group = BottleGroup.Accuracy,       Level = 1 } },
            { BottleType.Accuracy,         new BottleConfig { Group = BottleGroup.Accuracy,       Level = 2 } },
            { BottleType.AccuracyBig,      new BottleConfig { Group = BottleGroup.Accuracy,       Level = 3 } },

            // Attack Range family
            { BottleType.SmallAtkRange,    new BottleConfig { Group = BottleGroup.AtkRange,       Level = 1 } },
            { BottleType.AtkRange,         new BottleConfig { Group = BottleGroup.AtkRange,       Level = 2 } },

            // OverExp family
            { BottleType.SmallOverExp,     new BottleConfig { Group = BottleGroup.OverExp,        Level = 1 } },
            { BottleType.OverExp,          new BottleConfig { Group = BottleGroup.OverExp,        Level = 2 } },
            { BottleType.BigOverExp,       new BottleConfig { Group = BottleGroup.OverExp,        Level = 3 } },

            // Scroll of Escape (exclusive group, same level for both kinds)
            { BottleType.ScrollOfEscape,        new BottleConfig { Group = BottleGroup.ScrollOfEscape, Level = 1 } },
            { BottleType.BlessedScrollOfEscape, new BottleConfig { Group = BottleGroup.ScrollOfEscape, Level = 1 } },

            // Reward Exp family (Small -> Normal(Mid) -> Big)
            { BottleType.SmallRewardExp,        new BottleConfig { Group = BottleGroup.RewardExp, Level = 1 } },
            { BottleType.RewardExp,             new BottleConfig { Group = BottleGroup.RewardExp, Level = 2 } },
            { BottleType.BigRewardExp,          new BottleConfig { Group = BottleGroup.RewardExp, Level = 3 } },

            // Reward SP family (Small -> Normal(Mid) -> Big)
            { BottleType.SmallRewardSp,         new BottleConfig { Group = BottleGroup.RewardSp, Level = 1 } },
            { BottleType.RewardSp,              new BottleConfig { Group = BottleGroup.RewardSp, Level = 2 } },
            { BottleType.BigRewardSp,           new BottleConfig { Group = BottleGroup.RewardSp, Level = 3 } },
        };

        /// <summary>
        /// True when the player can cast this bottle right now without hitting an
        /// already-active buff of the same group at an equal or higher level.
        /// </summary>
        public static bool CanApply(BottleType type)
        {
            return CheckCanApply(type, removeWeaker: false);
        }

        /// <summary>
        /// True when the player can cast this bottle; weaker same-group buffs are
        /// removed first. Nothing is removed when an active buff of the same group
        /// is equal or stronger.
        /// </summary>
        public static bool CanApplyAndRemoveWeaker(BottleType type)
        {
            return CheckCanApply(type, removeWeaker: true);
        }

        /// <summary>
        /// With removeWeaker false this is a pure query that changes no effects.
        /// </summary>
        private static bool CheckCanApply(BottleType type, bool removeWeaker)
        {
            // None and types without a table entry are always refused.
            if (type == BottleType.Null || !BottleConfigs.TryGetValue(type, out var config))
            {
                return false;
            }

            // With no player status or effect controller yet, nothing can be checked, so the
            // bottle is refused.
            var statusController = Game.GameManager.I?.PlayerStatus?.StatusEffectController;
            if (statusController == null)
            {
                return false;
            }

            // Created lazily, so a scan that finds no weaker effect allocates nothing.
            List<AppliedStatusEffect> weakerToRemove = null;

            foreach (var effect in statusController.ActiveEffects)
            {
                if (effect?.Data is null) continue;
                if (effect.RemainingDuration <= 0f) continue;   // effect expired but not yet swept
                // Only ApplyStatus effects take part in the stacking check.
                if (effect.Data.effectType != Game.StatusEffects.StatusEffectType.Buff) continue;

                // The source skill id is read as a BottleType. Ids with no table entry are
                // skipped.
                if (!BottleConfigs.TryGetValue((BottleType)effect.Data.sourceSkillId, out var other)) continue;
                if (other.Group != config.Group) continue;

                // For example, with BigHp (3) active, using MidHp (2) gives 3 >= 2 and is refused.
                // With SmallHp (1) active instead, it is weaker and gets queued for removal.
                if (other.Level >= config.Level)
                {
                    // Same group and the active effect is the same level or
                    // stronger: the bottle cannot be applied.
                    return false;
                }

                if (removeWeaker)
                {
                    // Effects are collected here, not removed. Removing inside the loop would
                    // change ActiveEffects while it is enumerated, and a stronger effect found
                    // later must still refuse the bottle with nothing removed.
                    weakerToRemove ??= new List<AppliedStatusEffect>();
                    weakerToRemove.Add(effect);
                }
            }

            // Remove weaker buffs of the same group. Only reached when removeWeaker
            // is true and no same-or-stronger candidate was found.
            if (weakerToRemove is not null)
            {
                for (int i = 0; i < weakerToRemove.Count; i++)
                {
                    // Removal is by runtime id, so every weaker effect of the group is cleared,
                    // not just the first.
                    statusController.RemoveEffect(weakerToRemove[i].RuntimeId);
                }
            }

            // Also reached when no effect of the same group is active at all.
            return true;
        }
    }
}
