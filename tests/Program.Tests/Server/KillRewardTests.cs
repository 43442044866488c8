/*
 * Builds a host-client world with the party and reward services, spawns three heroes, and forms a
 * party of Ann and Bob. It then hands PartyRewardService.Current a damage table with one entry for
 * Ann, tagged with the party id and join time, and one untagged entry for Cid. Each hero's
 * experience and skill points after the kill are compared with the saved values plus fixed
 * fractions of mob.ExpGive. Hero must run after the world is built, because it spawns into that
 * world.
 */
using System.Collections.Generic;
using Game.EventSystem;
using PurrNet;
using Server;
using Server.LocationInterest;
using Server.Party;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // A slain mob pays its damage dealers experience and skill points by their share, a party's share split with its bonus.
    [Collection("Engine")]
    public class KillRewardTests
    {
        private static readonly PlayerID Ann = new PlayerID(10), Bob = new PlayerID(11), Cid = new PlayerID(12);

        // A spawned hero with the stat blocks the prefab's PlayerStatus carries, read from its saved progress.
        private static HeroIdentity Hero(ServerWorld world, PlayerID player, int heroId, string name)
        {
            var hero = world.Spawn(player, heroId, name);
            var status = hero.PlayerStatus;
            var progress = status.PlayerStatusProgress;
            // The reward adds to status, so seeding it from the saved progress makes the before
            // snapshot and the expected sums start from the same numbers.
            status.status = new Attribute { lv = progress.playerLevel, exp = progress.currentExp, sp = progress.currentSp };
            status.statusAdd = new SubAttribute();
            status.statusEquip = new SumEquip();
            status.statusGrowth = new StatusGrowth();
            status.growthSetting = new StatusGrowth();
            status.spAttribute = new SpAttribute();
            status.startExp = 1000;
            status.multipleExp = 1f;
            // Each hero gets its own event system rather than sharing one.
            status.E = new GameEventSystem();
            return hero;
        }

        [Fact]
        public void A_kill_pays_each_hero_the_mobs_experience_times_his_share()
        {
            var world = new ServerWorld(hostClient: true, register: b =>
            {
                b.Register<PlayerLocationRegistry>(Lifetime.Singleton).AsSelf();
                b.RegisterEntryPoint<PartyService>(Lifetime.Singleton).AsSelf();
                b.RegisterEntryPoint<PartyRewardService>(Lifetime.Singleton).AsSelf();
            });
            var heroes = new[] { Hero(world, Ann, 1, "Ann"), Hero(world, Bob, 2, "Bob"), Hero(world, Cid, 3, "Cid") };
            var party = world.Container.Resolve<PartyService>();
            // Each call runs inside an RPCContext scope, so the service sees it as coming from
            // that player; the invite must come before the accept.
            using (RPCContext.As(Ann)) party.RequestInvite(Bob);
            using (RPCContext.As(Bob)) party.RequestAccept(PartyService.ClientInvitationId);
            // joinedAt becomes Ann's FirstDamageAt, so her damage counts as dealt while she was in
            // the party.
            Assert.True(party.TryGetMembership(Ann, out var partyId, out var joinedAt));

            var mob = new GameObject("Mob").AddComponent<EnemyStatus>();
            // The mob's level is set from Ann's level, so the equal-level shares below hold.
            mob.LevelEnemy = heroes[0].PlayerStatus.status.lv;
            mob.baseExpMax = 100;
            // This is a snapshot taken before the grant, so the later check compares against
            // pre-kill values.
            var before = System.Array.ConvertAll(heroes, h => (h.PlayerStatus.status.exp, h.PlayerStatus.status.sp));

            // Ann's party dealt 600 of 1000; Cid alone 400.
            var now = Time.time;
            var contributions = new Dictionary<PlayerID, MobDamageContribution>
            {
                [Ann] = new MobDamageContribution { Damage = 600, FirstDamageAt = joinedAt, LastDamageAt = now, PartyIdAtFirstDamage = partyId },
                [Cid] = new MobDamageContribution { Damage = 400, FirstDamageAt = now, LastDamageAt = now },
            };
            Assert.True(PartyRewardService.Current.TryGrantMobKillRewards(mob, null, contributions, now));

            // Equal levels: each member gets half the party's 0.6, plus half of the two-member bonus (a
            // quarter more); skill points are a fifth of the experience.
            var shares = new[] { 0.375f, 0.375f, 0.4f };
            for (int i = 0; i < heroes.Length; i++)
            {
                // Example: if ExpGive were 100, Ann's share gives 37.5. The int cast adds 37
                // experience and (int)(37.5 × 0.2) = 7 skill points. Cid's 0.4 gives 40 and 8.
                var exp = mob.ExpGive * shares[i];
                Assert.Equal((before[i].exp + (int)exp, before[i].sp + (int)(exp * 0.2f)),
                    (heroes[i].PlayerStatus.status.exp, heroes[i].PlayerStatus.status.sp));
            }
        }
    }
}
