/*
 * Tests the server's party service in host mode, so one process runs both the server and its
 * client. The client's view shows in PartyService's static snapshot, invitation id and vitals.
 * Three heroes are spawned, and each command runs under RPCContext.As as if that player had sent
 * it. Commands report true even when refused. The reason comes instead from the static
 * OnCommandRejected event, collected in a list that is cleared around each check. Because that
 * event is static, each test instance subscribes in its constructor and must unsubscribe in
 * Dispose. Otherwise the lists of finished tests would keep collecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PurrNet;
using Server.LocationInterest;
using Server.Party;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // Players send party commands; the server keeps the parties and tells every member the new roster.
    [Collection("Engine")]
    public class PartyServiceTests : IDisposable
    {
        private static readonly PlayerID Ann = new PlayerID(10), Bob = new PlayerID(11), Cid = new PlayerID(12);
        private readonly ServerWorld _world;
        private readonly PartyService _party;
        private readonly List<PartyRejectReason> _rejections = new List<PartyRejectReason>();

        public PartyServiceTests()
        {
            // A host: the server and its own client, whose party commands go out as server RPCs.
            _world = new ServerWorld(hostClient: true, register: b =>
            {
                // The location registry and the party service are registered as singletons, the
                // service as an entry point, so they can be resolved from the container.
                b.Register<PlayerLocationRegistry>(Lifetime.Singleton).AsSelf();
                b.RegisterEntryPoint<PartyService>(Lifetime.Singleton).AsSelf();
            });
            _party = _world.Container.Resolve<PartyService>();
            _world.Spawn(Ann, 1, "Ann");
            _world.Spawn(Bob, 2, "Bob");
            _world.Spawn(Cid, 3, "Cid");
            PartyService.OnCommandRejected += _rejections.Add;
        }

        public void Dispose() => PartyService.OnCommandRejected -= _rejections.Add;

        private void As(PlayerID player, Func<PartyService, bool> command)
        {
            // The scope makes the command look as if it came from the given player, and the true
            // result only means the command was handled.
            using (RPCContext.As(player))
                Assert.True(command(_party));
        }

        private void Join(PlayerID leader, PlayerID member)
        {
            As(leader, p => p.RequestInvite(member));
            // Accepts with the invitation id the host client received last.
            As(member, p => p.RequestAccept(PartyService.ClientInvitationId));
        }

        /// <summary>
        /// Empty when the player has no party or the party is not found.
        /// </summary>
        private PlayerID[] Members(PlayerID player) =>
            _party.TryGetMembership(player, out var id, out _) && _party.TryGetParty(id, out var party)
                ? party.Members.Select(m => m.Player).ToArray()
                : Array.Empty<PlayerID>();

        private PartyRejectReason LastRejection(PlayerID player, Func<PartyService, bool> command)
        {
            _rejections.Clear();
            As(player, command);
            // Exactly one rejection must come from the command.
            return Assert.Single(_rejections);
        }

        [Fact]
        public void Members_invite_accept_hand_over_kick_and_leave_and_every_member_sees_the_roster()
        {
            Join(Ann, Bob);
            Assert.Equal(new[] { Ann, Bob }, Members(Bob));
            var snapshot = PartyService.ClientSnapshot;
            // The client snapshot shows Ann as leader of two.
            Assert.Equal((Ann, 2), (snapshot.Leader, snapshot.Members.Length));
            Assert.True(PartyService.TryGetClientMemberVitals(Bob, out var vitals));
            Assert.Equal(80, vitals.CurrentHp);

            Join(Ann, Cid);
            // Once Ann hands the lead to Bob, only Bob can kick. Cid is removed, and the client
            // sees Bob as leader.
            As(Ann, p => p.RequestTransferLeader(Bob));
            As(Bob, p => p.RequestKick(Cid));
            Assert.Equal(new[] { Ann, Bob }, Members(Ann));
            Assert.Empty(Members(Cid));
            Assert.Equal(Bob, PartyService.ClientSnapshot.Leader);

            // The last but one to leave ends the party for both.
            As(Ann, p => p.RequestLeave());
            Assert.Empty(Members(Bob));
            Assert.Equal(0u, PartyService.ClientSnapshot.PartyId);
            Assert.Empty(_rejections);
        }

        [Fact]
        public void Commands_outside_ones_rights_are_refused_with_their_reason()
        {
            // Inviting oneself, inviting an unknown player and leaving with no party are each
            // refused.
            Assert.Equal(PartyRejectReason.InvalidRequest, LastRejection(Ann, p => p.RequestInvite(Ann)));
            Assert.Equal(PartyRejectReason.PlayerUnavailable, LastRejection(Ann, p => p.RequestInvite(new PlayerID(99))));
            Assert.Equal(PartyRejectReason.InvalidRequest, LastRejection(Ann, p => p.RequestLeave()));

            Join(Ann, Bob);
            Assert.Equal(PartyRejectReason.AlreadyInParty, LastRejection(Cid, p => p.RequestInvite(Bob)));
            Assert.Equal(PartyRejectReason.NotLeader, LastRejection(Bob, p => p.RequestInvite(Cid)));
            Assert.Equal(PartyRejectReason.NotLeader, LastRejection(Bob, p => p.RequestKick(Ann)));
            // A leader kicking himself, or handing the lead to a non-member, is refused as
            // NotLeader.
            Assert.Equal(PartyRejectReason.NotLeader, LastRejection(Ann, p => p.RequestKick(Ann)));
            Assert.Equal(PartyRejectReason.NotLeader, LastRejection(Ann, p => p.RequestTransferLeader(Cid)));
            Assert.Equal(new[] { Ann, Bob }, Members(Ann));
        }

        [Fact]
        public void A_party_takes_eight_members_and_refuses_the_ninth()
        {
            // Six more members plus Ann and Bob make eight.
            for (ushort i = 0; i < 6; i++)
                Join(Ann, _world.Spawn(new PlayerID((ushort)(20 + i)), 20 + i, "Member" + i).owner.Value);
            Join(Ann, Bob);
            Assert.Equal(8, Members(Ann).Length);

            Assert.Equal(PartyRejectReason.PartyFull, LastRejection(Ann, p => p.RequestInvite(Cid)));
        }

        [Fact]
        public void An_invitation_lasts_twenty_seconds_and_a_newer_one_replaces_it()
        {
            // Cid's later invitation replaces Ann's, so Bob's accept joins Cid's party.
            As(Ann, p => p.RequestInvite(Bob));
            As(Cid, p => p.RequestInvite(Bob));
            As(Bob, p => p.RequestAccept(PartyService.ClientInvitationId));
            Assert.Equal(new[] { Cid, Bob }, Members(Bob));

            // Cid leaving a party of two ends it, so Bob is free for the next invitation.
            As(Cid, p => p.RequestLeave());
            As(Ann, p => p.RequestInvite(Bob));
            uint invitation = PartyService.ClientInvitationId;
            // 21 s of frames take the invitation past its 20 s.
            EngineLoop.RunFrames(60 * 21);
            Assert.Equal(PartyRejectReason.InvitationExpired, LastRejection(Bob, p => p.RequestAccept(invitation)));
            // The expired invitation is gone: accepting it again finds nothing.
            Assert.Equal(PartyRejectReason.InvitationMissing, LastRejection(Bob, p => p.RequestAccept(invitation)));
            Assert.Empty(Members(Bob));
        }

        [Fact]
        public void A_player_gets_twelve_commands_in_five_seconds_then_a_new_window()
        {
            _rejections.Clear();
            // Thirteen leaves in a row: the first twelve are handled and refused as
            // InvalidRequest, and the thirteenth is rate limited.
            for (int i = 0; i < 13; i++)
                As(Ann, p => p.RequestLeave());
            Assert.Equal(Enumerable.Repeat(PartyRejectReason.InvalidRequest, 12).Append(PartyRejectReason.RateLimited), _rejections);

            // Another player has a window of his own, and the player's own opens again after five seconds.
            Assert.Equal(PartyRejectReason.InvalidRequest, LastRejection(Bob, p => p.RequestLeave()));
            // 300 frames, about 5 s, open a new window for Ann.
            EngineLoop.RunFrames(60 * 5);
            Assert.Equal(PartyRejectReason.InvalidRequest, LastRejection(Ann, p => p.RequestLeave()));
        }
    }
}
