/*
 * Checks the pure combat formulas in LineageDamageFormula and EquipmentPenaltyCalculator against
 * hand-worked numbers. No engine or network state is set up, so each assertion stands on its own.
 */
using Game.Combat;
using Game.Slot.Enum;
using Menu;
using Xunit;

namespace Program.Tests.Game
{
    public class CombatFormulaTests
    {
        [Fact]
        public void Auto_attack_damage_is_76_times_attack_over_defense_times_multiplier()
        {
            // 76 × 100 / 50 × 1.5 = 228, compared to three decimal places.
            Assert.Equal(228f, LineageDamageFormula.CalculateAutoAttackDamage(100f, 50, 1.5f, null), 3);
            // Defense is floored at 1, and a negative attack deals nothing.
            Assert.Equal(760f, LineageDamageFormula.CalculateAutoAttackDamage(10f, 0, 1f, null), 3);
            Assert.Equal(0f, LineageDamageFormula.CalculateAutoAttackDamage(-5f, 10, 1f, null));
        }

        [Fact]
        public void Hit_chance_moves_two_percent_a_point_within_its_bounds()
        {
            // At equal values the chance is 0.8, and each point of difference moves it by 0.02, so
            // a 5 point lead gives 0.8 + 0.1 = 0.9.
            Assert.Equal(0.8f, LineageDamageFormula.CalculateHitChance01(10f, 10f), 4);
            Assert.Equal(0.9f, LineageDamageFormula.CalculateHitChance01(15f, 10f), 4);
            // A 100 point lead would pass 1 and a 100 point deficit would fall below 0, so these
            // two lines pin the upper bound at 0.98 and the lower bound at 0.2.
            Assert.Equal(0.98f, LineageDamageFormula.CalculateHitChance01(100f, 0f), 4);
            Assert.Equal(0.2f, LineageDamageFormula.CalculateHitChance01(0f, 100f), 4);
        }

        [Fact]
        public void Critical_chance_adds_the_weapon_base_and_caps_at_forty_percent()
        {
            // This overload takes a WeaponType directly; the call below passes an Item, whose
            // weaponType is read instead.
            float dagger = LineageDamageFormula.CalculateCriticalValue(30f, WeaponType.Dagger);
            Assert.Equal(0.3f, LineageDamageFormula.CalculateCriticalChance01(dagger), 4);
            float unarmed = LineageDamageFormula.CalculateCriticalValue(0f, new Item { weaponType = WeaponType.Null });
            // With no added critical value, an item whose weaponType is Null still yields 40.
            Assert.Equal(40f, unarmed);
            // 500 lies far above the cap, so the chance is clamped to 0.4.
            Assert.Equal(0.4f, LineageDamageFormula.CalculateCriticalChance01(500f), 4);
        }

        [Fact]
        public void Equipment_above_the_allowed_grade_cuts_stats_and_a_foreign_weapon_adds_its_penalty()
        {
            var bGradeSword = new Item { grade = ItemGrade.BGrade, weaponType = WeaponType.Sword };
            // Level 20 allows D grade, so a B grade item is two steps over: 20% off attack and accuracy.
            int level = EquipmentPenaltyCalculator.GetGradePenaltyLevel(bGradeSword, 20);
            Assert.Equal(2, level);
            // At level 52 the same B grade item is within the allowed grade and gives no steps.
            Assert.Equal(0, EquipmentPenaltyCalculator.GetGradePenaltyLevel(bGradeSword, 52));

            var stats = new SumAttribute { atk = 100, accuracy = 50, movespd = 5f, criticalRate = 10f, atkSpd = 1f };
            // ApplyGradePenalty changes the SumAttribute in place. At penalty level 2, atk 100
            // becomes 80, accuracy 50 becomes 40 and move speed 5 becomes 4, each 20% off.
            // criticalRate and atkSpd are set but not asserted.
            EquipmentPenaltyCalculator.ApplyGradePenalty(stats, level);
            Assert.Equal((80, 40), (stats.atk, stats.accuracy));
            Assert.Equal(4f, stats.movespd, 4);

            // A sword carries no foreign-weapon penalty for a Swordman but does carry one for a
            // Mage.
            Assert.False(EquipmentPenaltyCalculator.IsWeaponTypePenaltyRequired(bGradeSword, ClassType.Swordman));
            Assert.True(EquipmentPenaltyCalculator.IsWeaponTypePenaltyRequired(bGradeSword, ClassType.Mage));
        }
    }
}
