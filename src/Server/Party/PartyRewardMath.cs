/*
 * Stateless arithmetic behind kill and currency rewards. The reward service sums recent damage
 * with CalculateTotalValidDamage and turns each solo player's or party's damage into a fraction
 * with CalculateDamageShare. It then splits a party's fraction with CalculateMemberShare, where
 * members within MAX_PARTY_BONUS_LEVEL_GAP levels of the highest count at the highest level and
 * share an even bonus sized by GetPartyBonus.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Server.Party
{
    public static class PartyRewardMath
    {
        public const float MAX_PARTY_BONUS = 2.25f;

        // Members more than this many levels below the highest member share the level-based pool but do not receive the party bonus.
        public const int MAX_PARTY_BONUS_LEVEL_GAP = 5;
        /// <summary>
        /// Indexed by bonus-eligible member count; GetPartyBonus clamps the count to
        /// 1..PartySessionRegistry.MAX_MEMBERS, which must not exceed 8, the last index here.
        /// </summary>
        private static readonly float[] PARTY_BONUS_BY_MEMBER_COUNT =
        {
            0f,
            1.0f,
            1.25f,
            1.45f,
            1.65f,
            1.80f,
            1.95f,
            2.10f,
            2.25f
        };

        public static float GetPartyBonus(int eligibleMemberCount)
        {
            var clamped = Mathf.Clamp(eligibleMemberCount, 1, PartySessionRegistry.MAX_MEMBERS);
            return PARTY_BONUS_BY_MEMBER_COUNT[clamped];
        }

        /// <summary>
        /// Returns 0 on any non-positive input. Example: levels 20, 18 and 10 with group share 0.6
        /// give 2 bonus-eligible members and weight 20 + 20 + 10 = 50. The top two each get 0.6 ×
        /// 20 / 50 + 0.6 × 0.25 / 2 = 0.315, the level-10 member 0.6 × 10 / 50 = 0.12, together
        /// 0.75 = 0.6 × 1.25.
        /// </summary>
        public static float CalculateMemberShare(
            float groupDamageShare,
            int memberLevel,
            int highestMemberLevel,
            int totalDistributionWeight,
            int bonusEligibleMemberCount)
        {
            if (groupDamageShare <= 0f ||
                memberLevel <= 0 ||
                highestMemberLevel <= 0 ||
                totalDistributionWeight <= 0 ||
                bonusEligibleMemberCount <= 0)
            {
                return 0f;
            }

            var useLevelBonus = IsEligibleForPartyBonus(memberLevel, highestMemberLevel);
            // This has to match the weighting the caller used to build totalDistributionWeight, or
            // the base shares stop summing to groupDamageShare.
            var bonusLevel = useLevelBonus ? highestMemberLevel : memberLevel;
            var baseShare = groupDamageShare * bonusLevel / totalDistributionWeight;
            if (!useLevelBonus)
            {
                return baseShare;
            }

            var evenBonusAmount = groupDamageShare * (GetPartyBonus(bonusEligibleMemberCount) - 1f) / bonusEligibleMemberCount;
            return baseShare + evenBonusAmount;
        }

        public static bool IsEligibleForPartyBonus(int memberLevel, int highestMemberLevel)
        {
            return memberLevel > 0 &&
                   highestMemberLevel > 0 &&
                   highestMemberLevel - memberLevel <= MAX_PARTY_BONUS_LEVEL_GAP;
        }

        public static float CalculateDamageShare(long groupDamage, long totalDamage)
        {
            if (groupDamage <= 0 || totalDamage <= 0)
                return 0f;

            return (float)((double)groupDamage / totalDamage);
        }

        public static bool IsMemberEligibleByJoinTime(float joinedAt, float firstDamageAt)
        {
            return joinedAt <= firstDamageAt;
        }

        public static long CalculateTotalValidDamage(
            IReadOnlyDictionary<global::PurrNet.PlayerID, MobDamageContribution> contributions,
            float now,
            float validitySeconds)
        {
            if (contributions == null || validitySeconds < 0f)
            {
                return 0;
            }

            long total = 0;

            foreach (var pair in contributions)
            {
                if (!IsContributionRecent(pair.Value, now, validitySeconds))
                    continue;

                total += pair.Value.Damage;
            }

            return total;
        }

        public static bool IsContributionRecent(MobDamageContribution contribution, float now, float validitySeconds)
        {
            // With a 30-second window and a last hit at 100, now = 130 still counts and now =
            // 130.5 does not.
            return contribution.Damage > 0 && now - contribution.LastDamageAt <= validitySeconds;
        }
    }

    public static class PartyCurrencyMath
    {
        /// <summary>
        /// The first totalAmount % memberCount indexes get one extra unit, so the parts always sum
        /// to the total: 10 over 3 members gives 4, 3, 3.
        /// </summary>
        public static int CalculateMemberShare(int totalAmount, int memberCount, int memberIndex)
        {
            if (totalAmount <= 0 || memberCount <= 0 || memberIndex < 0 || memberIndex >= memberCount)
                return 0;

            var baseAmount = totalAmount / memberCount;
            var remainder = totalAmount % memberCount;
            return memberIndex < remainder ? baseAmount + 1 : baseAmount;
        }
    }
}
