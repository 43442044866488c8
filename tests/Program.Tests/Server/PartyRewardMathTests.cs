/*
 * Tests the pure reward math, so no engine runs. A mob's damage share goes to a party, and each
 * member gets a level-weighted part plus a slice of the size bonus. Damage counts only inside a
 * time window, and loot money splits evenly with the remainder going to the first members.
 */
using System.Collections.Generic;
using PurrNet;
using Server.Party;
using Xunit;

namespace Program.Tests.Server
{
    // A mob's reward goes to the damage dealers; a party splits its share by level plus a bonus for its size, and loot money evenly.
    public class PartyRewardMathTests
    {
        [Fact]
        public void A_party_of_three_equals_shares_its_damage_plus_the_size_bonus()
        {
            // 600 of 1000 damage gives 0.6.
            float groupShare = PartyRewardMath.CalculateDamageShare(600, 1000);
            Assert.Equal(0.6f, groupShare, 5);
            // 0.6 * 10/30 + 0.6 * 0.45 / 3
            Assert.Equal(0.29f, PartyRewardMath.CalculateMemberShare(groupShare, 10, 10, 30, 3), 5);
        }

        [Fact]
        public void The_bonus_grows_with_the_party_up_to_eight_and_a_lone_player_gets_none()
        {
            // Below two members there is no bonus, and the bonus stops growing after eight.
            Assert.Equal(1f, PartyRewardMath.GetPartyBonus(0));
            Assert.Equal(1f, PartyRewardMath.GetPartyBonus(1));
            Assert.Equal(1.25f, PartyRewardMath.GetPartyBonus(2));
            Assert.Equal(2.25f, PartyRewardMath.GetPartyBonus(8));
            Assert.Equal(2.25f, PartyRewardMath.GetPartyBonus(20));
        }

        [Fact]
        public void Members_within_five_levels_of_the_top_count_at_its_level_and_lower_ones_get_only_their_own_weight()
        {
            // Levels 20 and 15: the lower member is within the gap, so both weigh 20 out of 40.
            Assert.Equal(0.5f * 20 / 40 + 0.5f * 0.25f / 2, PartyRewardMath.CalculateMemberShare(0.5f, 15, 20, 40, 2), 5);
            // Level 14 is six below: its own weight only, no bonus.
            Assert.Equal(0.5f * 14 / 40, PartyRewardMath.CalculateMemberShare(0.5f, 14, 20, 40, 2), 5);
            Assert.True(PartyRewardMath.IsEligibleForPartyBonus(15, 20));
            Assert.False(PartyRewardMath.IsEligibleForPartyBonus(14, 20));

            // A zero share, or a total weight of 0, gives 0 instead of a division.
            Assert.Equal(0f, PartyRewardMath.CalculateMemberShare(0f, 10, 10, 30, 3));
            Assert.Equal(0f, PartyRewardMath.CalculateMemberShare(0.5f, 10, 10, 0, 3));
        }

        [Fact]
        public void Only_damage_from_the_last_thirty_seconds_counts_and_a_member_must_have_joined_before_the_first_hit()
        {
            var contributions = new Dictionary<PlayerID, MobDamageContribution>
            {
                [new PlayerID(1)] = new MobDamageContribution { Damage = 300, LastDamageAt = 70f },
                [new PlayerID(2)] = new MobDamageContribution { Damage = 500, LastDamageAt = 69.9f },
                [new PlayerID(3)] = new MobDamageContribution { Damage = 0, LastDamageAt = 99f },
            };
            // At time 100 with a 30 s window, damage at 70 counts and damage at 69.9 does not, so
            // only 300 remains. Zero damage adds nothing, and a negative window gives 0.
            Assert.Equal(300L, PartyRewardMath.CalculateTotalValidDamage(contributions, 100f, 30f));
            Assert.Equal(0L, PartyRewardMath.CalculateTotalValidDamage(contributions, 100f, -1f));
            // Zero total damage gives a share of 0.
            Assert.Equal(0f, PartyRewardMath.CalculateDamageShare(10, 0));

            // A join at the moment of the first hit still counts; one 0.1 s later does not.
            Assert.True(PartyRewardMath.IsMemberEligibleByJoinTime(5f, 5f));
            Assert.False(PartyRewardMath.IsMemberEligibleByJoinTime(5.1f, 5f));
        }

        [Fact]
        public void Loot_money_splits_evenly_with_the_remainder_to_the_first_members()
        {
            // 10 over 3 is 3 each with 1 left over, which goes to index 0: 4, 3, 3.
            Assert.Equal(new[] { 4, 3, 3 }, System.Array.ConvertAll(new[] { 0, 1, 2 }, i => PartyCurrencyMath.CalculateMemberShare(10, 3, i)));
            // Index 3 is past the end of the party and gets 0, as does a negative total.
            Assert.Equal(0, PartyCurrencyMath.CalculateMemberShare(10, 3, 3));
            Assert.Equal(0, PartyCurrencyMath.CalculateMemberShare(-10, 3, 0));
        }
    }
}
