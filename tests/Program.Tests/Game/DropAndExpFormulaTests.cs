/*
 * Checks GameHelper's experience, adena and drop-penalty formulas, and AdenaFormatter's label text
 * and colour, using worked numbers. Only the label test creates engine objects, but every test
 * resets EngineLoop first.
 */
using Assets.Script.Game;
using Helpers;
using TMPro;
using UnityEngine;
using Xunit;
using MonsterGrade = Enemy.EnemyHelper.MonsterGrade;

namespace Program.Tests.Game
{
    // A kill pays experience and adena scaled down when the hero outlevels the mob; amounts show as short adena text.
    [Collection("Engine")]
    public class DropAndExpFormulaTests
    {
        public DropAndExpFormulaTests()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void A_kill_pays_experience_and_adena_by_level_gap_and_grade()
        {
            // The first level is 8 above the second. The 3 levels past the free 5 cost 30%, so 100
            // becomes 70.
            Assert.Equal(70, GameHelper.CalculateFinalExp(100, 50, 42));
            // The amount varies within a base range, so ranges are asserted rather than exact
            // values. At equal levels a Normal mob pays 55 to 104, and X2 doubles that.
            Assert.InRange(GameHelper.CalculateAdenaAmount(10, 10, MonsterGrade.Normal), 55, 104);
            Assert.InRange(GameHelper.CalculateAdenaAmount(10, 10, MonsterGrade.X2), 110, 208);
            // Here the second level is the higher one, 9 above the first, so the 0.2 drop factor
            // scales 55..104 down to 11..21.
            Assert.InRange(GameHelper.CalculateAdenaAmount(10, 19, MonsterGrade.Normal), 11, 21);
            // A 10 level gap pays nothing, even for a RaidBoss.
            Assert.Equal(0, GameHelper.CalculateAdenaAmount(10, 20, MonsterGrade.RaidBoss));
        }

        [Fact]
        public void Experience_is_full_up_to_five_levels_above_then_falls_ten_percent_a_level()
        {
            Assert.Equal(100, GameHelper.CalculateFinalExp(100, 10, 40));
            Assert.Equal(100, GameHelper.CalculateFinalExp(100, 45, 40));
            // One level past the free 5 removes 10%. At 14 levels above, 10% remains; at 15,
            // nothing does.
            Assert.Equal(90, GameHelper.CalculateFinalExp(100, 46, 40));
            Assert.Equal(10, GameHelper.CalculateFinalExp(100, 54, 40));
            Assert.Equal(0, GameHelper.CalculateFinalExp(100, 55, 40));
            // 10% of 4 is 0.4, which comes out as 0.
            Assert.Equal(0, GameHelper.CalculateFinalExp(4, 54, 40));
        }

        [Fact]
        public void Drops_fall_a_fifth_a_level_from_six_above_and_stop_at_ten()
        {
            Assert.Equal(1f, GameHelper.GetDropPenalty(15, 10));
            // GetDropPenalty takes the higher level first. Six levels above gives 1 − 0.2 = 0.8.
            Assert.Equal(0.8f, GameHelper.GetDropPenalty(16, 10));
            Assert.Equal(0.2f, GameHelper.GetDropPenalty(19, 10));
            Assert.Equal(0f, GameHelper.GetDropPenalty(20, 10));
        }

        [Fact]
        public void The_adena_range_grows_with_level_and_grade_and_starts_at_level_one()
        {
            GameHelper.CalculateBaseAdenaRange(0, MonsterGrade.Normal, out var min0, out var max0);
            GameHelper.CalculateBaseAdenaRange(1, MonsterGrade.Normal, out var min1, out var max1);
            Assert.Equal((6, 13), (min0, max0));
            // Level 0 gives the same range as level 1, so levels below 1 are treated as 1.
            Assert.Equal((min1, max1), (min0, max0));

            GameHelper.CalculateBaseAdenaRange(10, MonsterGrade.RaidBoss, out var min, out var max);
            // This is twenty times the 55..104 range that a level 10 Normal mob pays at no level
            // gap.
            Assert.Equal((1100, 2080), (min, max));
        }

        [Fact]
        public void Adena_labels_shorten_large_amounts_and_colour_them_by_size()
        {
            var label = new GameObject("Gold").AddComponent<TextMeshProUGUI>();
            // 2,340,000 is shortened to two decimals with an m suffix and shown in the green used
            // for that size.
            AdenaFormatter.SetText(label, 2_340_000);
            Assert.Equal("2.34m", label.text);
            Assert.Equal((Color)new Color32(50, 230, 80, 255), label.color);

            // With isNeedFormat false, the label shows the raw number.
            AdenaFormatter.SetText(label, 2_340_000, isNeedFormat: false);
            Assert.Equal("2340000", label.text);

            Assert.Equal("999a", AdenaFormatter.FormatAdena(999));
            Assert.Equal("1.5k", AdenaFormatter.FormatAdena(1500));
            // A billion is shown with the mm suffix, and a negative amount keeps its sign and the
            // a suffix.
            Assert.Equal("1mm", AdenaFormatter.FormatAdena(1_000_000_000));
            Assert.Equal("-5a", AdenaFormatter.FormatAdena(-5));
            Assert.NotEqual(AdenaFormatter.GetAmountColor(50_000), AdenaFormatter.GetAmountColor(500_000));
            Assert.Equal(AdenaFormatter.GetAmountColor(0), AdenaFormatter.GetAmountColor(999));
            // Colour depends only on the size band: 0 and 999 share one band, and 1000 starts the
            // next.
            Assert.NotEqual(AdenaFormatter.GetAmountColor(999), AdenaFormatter.GetAmountColor(1000));
        }
    }
}
