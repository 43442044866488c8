/*
 * Exercises PlayerPvpRules and the PvP methods on HeroIdentity. Aggression and assistance set a
 * flag deadline in Unix seconds, kills raise karma and kill counts, and karma falls through
 * experience or death. Heroes are built from a defaulted PlayerStatusProgress with the given
 * karma, PK count and flag deadline. Flag durations are measured against the current clock, so the
 * ranges allow a second of drift.
 */
using System;
using SaveData.DataStorage;
using Server;
using UnityEngine;
using Xunit;

namespace Program.Tests.Server
{
    // The server keeps each hero's PvP standing: hitting an innocent flags the attacker, killing one makes him chaotic.
    [Collection("Engine")]
    public class PvpTests
    {
        public PvpTests()
        {
            // The world is built only for its side effects; the instance is discarded and Hero
            // goes through static ServerWorld members.
            new ServerWorld();
        }

        private static HeroIdentity Hero(int karma = 0, int pkKills = 0, long flagUntil = 0)
        {
            var progress = new PlayerStatusProgress();
            progress.InitializeDefault();
            progress.karma = karma;
            progress.pkKills = pkKills;
            progress.pvpFlagUntilUnixSeconds = flagUntil;
            return ServerWorld.Hero("Hero", progress);
        }

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Returns the remaining flag time in seconds, which reads negative once the flag has run
        /// out.
        /// </summary>
        private static long FlagSecondsLeft(HeroIdentity hero) =>
            hero.PlayerStatus.PlayerStatusProgress.pvpFlagUntilUnixSeconds - Now;

        [Fact]
        public void Hitting_an_innocent_flags_the_attacker_and_killing_him_makes_the_attacker_chaotic()
        {
            var attacker = Hero();
            var victim = Hero();

            attacker.RegisterPvpAggression(victim);
            Assert.Equal(PlayerPvpDisposition.Flagged, attacker.PvpDisposition);
            // Hitting a Peaceful hero flags for 15 seconds, and the range allows the clock to tick
            // once.
            Assert.InRange(FlagSecondsLeft(attacker), 14, 15);
            Assert.Equal(new Color(.8f, .2f, 1f), attacker.PvpNameColor);

            attacker.RegisterPvpKill(victim.PvpDisposition);
            Assert.Equal(PlayerPvpDisposition.Chaotic, attacker.PvpDisposition);
            // The first PK by a hero with no karma gives 240.
            Assert.Equal((240, 1), (attacker.Karma, attacker.PkKills));

            attacker.ReducePvpKarma(100);
            Assert.Equal(140, attacker.Karma);
            // On death at least 240 comes off, so 140 drops to 0.
            attacker.ReducePvpKarma(0, onDeath: true);
            Assert.Equal(0, attacker.Karma);
        }

        [Fact]
        public void Aggression_flags_for_fifteen_seconds_or_thirty_against_a_flagged_target_and_never_against_a_chaotic_one()
        {
            var attacker = Hero();
            // A target with karma is Chaotic, and attacking oneself does not count either, so
            // neither call flags.
            attacker.RegisterPvpAggression(Hero(karma: 50));
            attacker.RegisterPvpAggression(attacker);
            Assert.Equal(PlayerPvpDisposition.Peaceful, attacker.PvpDisposition);

            // A flagged target doubles the flag to 30 seconds.
            attacker.RegisterPvpAggression(Hero(flagUntil: Now + 60));
            Assert.InRange(FlagSecondsLeft(attacker), 29, 30);

            // A shorter flag never cuts a running longer one.
            attacker.RegisterPvpAggression(Hero());
            Assert.InRange(FlagSecondsLeft(attacker), 29, 30);
        }

        [Fact]
        public void Helping_an_attackable_hero_flags_the_helper_and_helping_an_innocent_does_not()
        {
            var helper = Hero();
            // Helping a Peaceful hero sets no flag.
            helper.RegisterPvpAssistance(Hero());
            Assert.Equal(PlayerPvpDisposition.Peaceful, helper.PvpDisposition);

            helper.RegisterPvpAssistance(Hero(karma: 10));
            Assert.InRange(FlagSecondsLeft(helper), 29, 30);
        }

        [Fact]
        public void Karma_outweighs_the_flag_and_the_flag_runs_out_at_its_second()
        {
            // By these cases the first argument acts as karma, the second as the flag deadline and
            // the third as the current second. Positive karma wins over any flag, and a deadline
            // equal to now has already run out.
            Assert.Equal(PlayerPvpDisposition.Chaotic, PlayerPvpRules.Resolve(1, 200, 100));
            Assert.Equal(PlayerPvpDisposition.Flagged, PlayerPvpRules.Resolve(0, 101, 100));
            Assert.Equal(PlayerPvpDisposition.Peaceful, PlayerPvpRules.Resolve(0, 100, 100));
            // Negative karma counts as Peaceful.
            Assert.Equal(PlayerPvpDisposition.Peaceful, PlayerPvpRules.Resolve(-30, 0, 100));

            Assert.False(PlayerPvpRules.CanAttack(PlayerPvpDisposition.Peaceful, false));
            // A true second argument permits attacking even a Peaceful hero.
            Assert.True(PlayerPvpRules.CanAttack(PlayerPvpDisposition.Peaceful, true));
            Assert.True(PlayerPvpRules.CanAttack(PlayerPvpDisposition.Flagged, false));
            Assert.True(PlayerPvpRules.CanAttack(PlayerPvpDisposition.Chaotic, false));
        }

        [Fact]
        public void Kills_count_by_the_victims_standing_and_karma_grows_with_each_pk()
        {
            var progress = new PlayerStatusProgress { karma = 480, pkKills = 2 };
            // Karma rises from 480 to 1200, that is 720 more, while the PK count goes from 2 to 3.
            Assert.True(PlayerPvpRules.ApplyKill(progress, PlayerPvpDisposition.Peaceful));
            Assert.Equal((1200, 3), (progress.karma, progress.pkKills));

            // A Flagged victim counts as a PvP kill: pvpKills goes up, while karma and PKs stay.
            Assert.True(PlayerPvpRules.ApplyKill(progress, PlayerPvpDisposition.Flagged));
            Assert.Equal((1200, 3, 1), (progress.karma, progress.pkKills, progress.pvpKills));

            // A Chaotic victim counts for nothing, and the call returns false.
            Assert.False(PlayerPvpRules.ApplyKill(progress, PlayerPvpDisposition.Chaotic));
            Assert.Equal((1200, 3, 1), (progress.karma, progress.pkKills, progress.pvpKills));

            // Negative karma starts over from zero; the sum stops at int.MaxValue.
            var negative = new PlayerStatusProgress { karma = -500 };
            // From -500 the karma is treated as 0 before the 240 is added.
            PlayerPvpRules.ApplyKill(negative, PlayerPvpDisposition.Peaceful);
            Assert.Equal(240, negative.karma);
            var saturated = new PlayerStatusProgress { karma = int.MaxValue - 10, pkKills = int.MaxValue };
            PlayerPvpRules.ApplyKill(saturated, PlayerPvpDisposition.Peaceful);
            // Both karma and the PK count stop at int.MaxValue instead of wrapping.
            Assert.Equal((int.MaxValue, int.MaxValue), (saturated.karma, saturated.pkKills));
        }

        [Fact]
        public void Death_takes_a_quarter_of_karma_but_at_least_240_and_experience_burns_it_off()
        {
            // 2000 loses a quarter, which is 500. 600 loses the 240 floor because its quarter is
            // only 150, and 100 cannot lose 240, so it stops at 0.
            Assert.Equal(1500, PlayerPvpRules.ReduceKarmaOnDeath(2000));
            Assert.Equal(360, PlayerPvpRules.ReduceKarmaOnDeath(600));
            Assert.Equal(0, PlayerPvpRules.ReduceKarmaOnDeath(100));

            // The experience-based reduction subtracts directly and never goes below 0; an amount
            // of zero takes nothing.
            Assert.Equal(200, PlayerPvpRules.ReduceKarma(300, 100));
            Assert.Equal(0, PlayerPvpRules.ReduceKarma(300, 1000));
            Assert.Equal(300, PlayerPvpRules.ReduceKarma(300, 0));

            var hero = Hero(karma: 300);
            // A negative amount leaves karma untouched rather than raising it.
            hero.ReducePvpKarma(-5);
            Assert.Equal(300, hero.Karma);
        }

        [Fact]
        public void Only_a_chaotic_hero_past_five_pks_drops_items_on_death()
        {
            // Dropping needs positive karma and more than five PKs.
            Assert.True(PlayerPvpRules.CanDropOnDeath(1, 6));
            Assert.False(PlayerPvpRules.CanDropOnDeath(1, 5));
            Assert.False(PlayerPvpRules.CanDropOnDeath(0, 20));
        }

        [Fact]
        public void A_chaotic_name_reddens_with_karma_up_to_full_red_at_2400()
        {
            Assert.Equal(Color.white, Hero().PvpNameColor);
            // Any positive karma starts from this pale red.
            Assert.Equal(new Color(1f, .6f, .6f), Hero(karma: 1).PvpNameColor);
            Assert.Equal(Color.red, Hero(karma: 2400).PvpNameColor);
            Assert.Equal(Color.red, Hero(karma: 90000).PvpNameColor);
            var half = Hero(karma: 1200).PvpNameColor;
            // At 1200 the expected color is 7/15 of the way from pale red to full red.
            Assert.Equal(Color.Lerp(new Color(1f, .6f, .6f), Color.red, 7 / 15f), half);
        }
    }
}
