/*
 * Hands out a killed mob's reward in fractions of its recent damage. Contributions within
 * CONTRIBUTION_VALIDITY_SECONDS are summed into one total. Damage dealt outside a party earns its
 * owner a direct fraction. Damage dealt under a party is pooled by the party id held at the first
 * hit and split among members who joined before the pool's first hit and are alive, in the mob's
 * location and within PARTY_REWARD_RADIUS. Initialize publishes the instance as Current and
 * Dispose withdraws it.
 */
using System;
using System.Collections.Generic;
using Game.Locations;
using Server.LocationInterest;
using PurrNet;
using UnityEngine;
using VContainer.Unity;

namespace Server.Party
{
    public sealed class PartyRewardService : IInitializable, IDisposable
    {
        public const float CONTRIBUTION_VALIDITY_SECONDS = 30f;
        public const float PARTY_REWARD_RADIUS = 100f;

        private readonly PartyService _partyService;
        private readonly PlayerLocationRegistry _playerLocations;
        /// <summary>
        /// Maps a party id to its pooled damage and earliest hit for the kill in progress; it is
        /// cleared at the start of each TryGrantMobKillRewards.
        /// </summary>
        private readonly Dictionary<uint, PartyDamagePool> _partyPools = new();
        private readonly List<PartyMemberState> _eligibleMembers = new(8);

        public static PartyRewardService Current { get; private set; }

        public PartyRewardService(PartyService partyService, PlayerLocationRegistry playerLocations)
        {
            _partyService = partyService;
            _playerLocations = playerLocations;
        }

        public void Initialize()
        {
            Current = this;
        }

        public void Dispose()
        {
            // Clears Current only if it still points here, so disposing an older instance leaves a
            // newer one registered.
            if (Current == this)
            {
                Current = null;
            }
        }

        /// <summary>
        /// Returns true if at least one grant succeeded, and false on a missing enemy status, no
        /// contributions or no recent damage.
        /// </summary>
        public bool TryGrantMobKillRewards(
            EnemyStatus enemyStatus,
            EnemyIdentity enemyIdentity,
            IReadOnlyDictionary<PlayerID, MobDamageContribution> contributions,
            float now)
        {
            if (enemyStatus == null || contributions == null || contributions.Count == 0)
                return false;

            _partyPools.Clear();

            // The total counts solo and party damage alike, so every fraction is of all recent
            // damage; a contributor skipped later leaves its fraction ungranted.
            var totalValidDamage = PartyRewardMath.CalculateTotalValidDamage(
                contributions,
                now,
                CONTRIBUTION_VALIDITY_SECONDS);

            foreach (var pair in contributions)
            {
                var contribution = pair.Value;
                if (!IsRecent(contribution, now) || contribution.PartyIdAtFirstDamage == 0)
                    continue;

                // A missing pool comes back as default with Damage 0, so its first contribution
                // sets FirstDamageAt and later ones keep the earliest time.
                if (!_partyPools.TryGetValue(contribution.PartyIdAtFirstDamage, out var pool))
                {
                    pool.FirstDamageAt = contribution.FirstDamageAt;
                }
                else if (contribution.FirstDamageAt < pool.FirstDamageAt)
                {
                    pool.FirstDamageAt = contribution.FirstDamageAt;
                }

                pool.Damage += contribution.Damage;
                // The pool is a struct copy, so the updated value has to be stored back.
                _partyPools[contribution.PartyIdAtFirstDamage] = pool;
            }

            if (totalValidDamage <= 0)
                return false;

            var anyGranted = false;
            // Without an enemy identity the location check is skipped and distance is measured
            // from the world origin.
            var enemyLocation = enemyIdentity != null ? enemyIdentity.CurrentLocation : LocationsType.None;
            var enemyPosition = enemyIdentity != null ? enemyIdentity.transform.position : Vector3.zero;

            foreach (var pair in contributions)
            {
                var contribution = pair.Value;
                // Only contributions made outside a party (party id 0) are paid here; party damage
                // is paid through the pools below.
                if (contribution.PartyIdAtFirstDamage != 0 || !IsRecent(contribution, now))
                    continue;

                if (!TryResolveEligibleHero(pair.Key, enemyLocation, enemyPosition, out var hero))
                    continue;

                var share = PartyRewardMath.CalculateDamageShare(contribution.Damage, totalValidDamage);
                anyGranted |= TryGrantReward(hero, enemyStatus, share);
            }

            foreach (var pair in _partyPools)
            {
                // A party that no longer exists gets nothing for its pool.
                if (!_partyService.TryGetParty(pair.Key, out var party))
                    continue;

                CollectEligibleMembers(party, pair.Value.FirstDamageAt, enemyLocation, enemyPosition);
                if (_eligibleMembers.Count == 0)
                    continue;

                // The first pass finds the highest level. Levels under 1 count as 1, and heroes
                // that cannot be resolved are skipped in every pass.
                var highestMemberLevel = 0;
                for (var i = 0; i < _eligibleMembers.Count; i++)
                {
                    if (!PlayerIdentity<HeroIdentity>.TryGetPlayer(_eligibleMembers[i].Player, out var hero) ||
                        hero?.PlayerStatus == null)
                        continue;

                    var memberLevel = Mathf.Max(1, hero.PlayerStatus.status.lv);
                    highestMemberLevel = Mathf.Max(highestMemberLevel, memberLevel);
                }

                if (highestMemberLevel <= 0)
                    continue;

                // Example: levels 20, 18 and 10 give 2 bonus-eligible members and weight 20 + 20 +
                // 10 = 50, the inputs PartyRewardMath.CalculateMemberShare expects.
                var bonusEligibleMemberCount = 0;
                var totalDistributionWeight = 0;
                for (var i = 0; i < _eligibleMembers.Count; i++)
                {
                    if (!PlayerIdentity<HeroIdentity>.TryGetPlayer(_eligibleMembers[i].Player, out var hero) ||
                        hero?.PlayerStatus == null)
                        continue;

                    var memberLevel = Mathf.Max(1, hero.PlayerStatus.status.lv);
                    if (PartyRewardMath.IsEligibleForPartyBonus(memberLevel, highestMemberLevel))
                    {
                        bonusEligibleMemberCount++;
                        totalDistributionWeight += highestMemberLevel;
                    }
                    else
                    {
                        totalDistributionWeight += memberLevel;
                    }
                }

                // The party's fraction of all recent damage: 600 of 1000 gives 0.6 before the
                // member split.
                var groupDamageShare = PartyRewardMath.CalculateDamageShare(pair.Value.Damage, totalValidDamage);
                for (var i = 0; i < _eligibleMembers.Count; i++)
                {
                    if (!PlayerIdentity<HeroIdentity>.TryGetPlayer(_eligibleMembers[i].Player, out var hero) ||
                        hero?.PlayerStatus == null)
                        continue;

                    var memberLevel = Mathf.Max(1, hero.PlayerStatus.status.lv);
                    var share = PartyRewardMath.CalculateMemberShare(
                        groupDamageShare,
                        memberLevel,
                        highestMemberLevel,
                        totalDistributionWeight,
                        bonusEligibleMemberCount);
                    anyGranted |= TryGrantReward(hero, enemyStatus, share);
                }
            }

            _eligibleMembers.Clear();
            _partyPools.Clear();
            return anyGranted;
        }

        /// <summary>
        /// Fills result with the player's party members who pass the hero checks at rewardPosition
        /// in the player's recorded location, and returns the count. Outside a party the result is
        /// the player alone or empty. A player with no recorded location reads as None, which skips
        /// the location check.
        /// </summary>
        public int CollectNearbyPartyMembers(
            PlayerID player,
            Vector3 rewardPosition,
            List<PlayerID> result)
        {
            result.Clear();
            var locationType = _playerLocations.Get(player, LocationsType.None);
            if (!_partyService.TryGetMembership(player, out var partyId, out _) ||
                !_partyService.TryGetParty(partyId, out var party))
            {
                if (TryResolveEligibleHero(player, locationType, rewardPosition, out _))
                {
                    result.Add(player);
                }

                return result.Count;
            }

            for (var i = 0; i < party.Members.Count; i++)
            {
                var playerId = party.Members[i].Player;
                if (TryResolveEligibleHero(playerId, locationType, rewardPosition, out _))
                {
                    result.Add(playerId);
                }
            }

            return result.Count;
        }

        private void CollectEligibleMembers(
            PartyState party,
            float firstDamageAt,
            LocationsType enemyLocation,
            Vector3 enemyPosition)
        {
            _eligibleMembers.Clear();
            for (var i = 0; i < party.Members.Count; i++)
            {
                var member = party.Members[i];
                // Join time is compared with the pool's earliest hit, so a member who joined
                // mid-fight is left out of that pool.
                if (!PartyRewardMath.IsMemberEligibleByJoinTime(member.JoinedAt, firstDamageAt))
                    continue;

                if (!TryResolveEligibleHero(member.Player, enemyLocation, enemyPosition, out _))
                    continue;

                _eligibleMembers.Add(member);
            }
        }

        /// <summary>
        /// A hero qualifies when it is registered, server-side, spawned, has a status with positive
        /// current HP, is in the enemy's location when the enemy has one, and is within
        /// PARTY_REWARD_RADIUS of enemyPosition.
        /// </summary>
        private bool TryResolveEligibleHero(
            PlayerID player,
            LocationsType enemyLocation,
            Vector3 enemyPosition,
            out HeroIdentity hero)
        {
            hero = null;
            if (!PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out var candidate) ||
                candidate == null ||
                !candidate.isServer ||
                !candidate.isSpawned ||
                candidate.PlayerStatus == null ||
                candidate.PlayerStatus.statusCal.hp <= 0)
            {
                return false;
            }

            // A player with no recorded location fails whenever the enemy has a location.
            if (enemyLocation != LocationsType.None &&
                (!_playerLocations.TryGet(player, out var memberLocation) || memberLocation != enemyLocation))
            {
                return false;
            }

            var offset = candidate.transform.position - enemyPosition;
            // Squared distances avoid a square root: the limit is 100 × 100 = 10000.
            if (offset.sqrMagnitude > PARTY_REWARD_RADIUS * PARTY_REWARD_RADIUS)
                return false;

            hero = candidate;
            return true;
        }

        private static bool IsRecent(MobDamageContribution contribution, float now)
        {
            return PartyRewardMath.IsContributionRecent(contribution, now, CONTRIBUTION_VALIDITY_SECONDS);
        }

        /// <summary>
        /// An exception from one grant is logged and counted as not granted, so the remaining
        /// players are still paid.
        /// </summary>
        private static bool TryGrantReward(HeroIdentity hero, EnemyStatus enemyStatus, float rewardShare)
        {
            try
            {
                hero.GrantKillReward(enemyStatus, rewardShare);
                return true;
            }
            catch (Exception exception)
            {
                var heroName = hero != null ? hero.name : "null";
                var enemyName = enemyStatus != null ? enemyStatus.enemyName : "null";
                Debug.LogError($"[PartyReward] Failed to grant reward. hero={heroName} enemy={enemyName} exception={exception}");
                return false;
            }
        }

        /// <summary>
        /// Damage summed over a party's contributions, with the earliest FirstDamageAt among them.
        /// </summary>
        private struct PartyDamagePool
        {
            public long Damage;
            public float FirstDamageAt;
        }
    }
}
