/*
 * Builds a server scope with the location, spatial, chat and party services, places four named
 * heroes, and calls IServerChatService.TryBuildDispatch directly to check who each channel reaches
 * and why a line is refused. Send wraps each line in a ChatSendRequest whose sequence rises by one
 * per call unless one is given. Repeat checks therefore only trigger when a test pins the session
 * or the sequence. Recipients sorts the filled list by id, so the assertions do not depend on the
 * order in which the service adds players.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Chat;
using Game.Locations;
using PurrNet;
using Server.Chat;
using Server.LocationInterest;
using Server.Party;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // A chat line reaches the players its channel names: those nearby, the whole area, one by name, or the party.
    [Collection("Engine")]
    public class ServerChatServiceTests
    {
        /// <summary>
        /// Ids 10 to 13 sort in the same order as the names, which the ordered array assertions
        /// rely on.
        /// </summary>
        private static readonly PlayerID Ann = new PlayerID(10), Bob = new PlayerID(11), Cid = new PlayerID(12), Dan = new PlayerID(13);
        private readonly ServerWorld _world;
        private readonly IServerChatService _chat;
        private uint _sequence;

        public ServerChatServiceTests()
        {
            // Every service the chat dispatch reads from is registered as a singleton; those
            // registered as entry points are also started by the scope.
            _world = new ServerWorld(hostClient: true, register: builder =>
            {
                builder.Register<PlayerLocationRegistry>(Lifetime.Singleton).AsSelf();
                builder.Register<LocationEnemyRegistry>(Lifetime.Singleton).AsSelf();
                builder.RegisterEntryPoint<SpatialCellRegistry>(Lifetime.Singleton).AsSelf();
                builder.Register<LocationInterestService>(Lifetime.Singleton).AsSelf();
                builder.Register<ServerChatSettings>(Lifetime.Singleton).As<IServerChatSettings>().AsSelf();
                builder.RegisterEntryPoint<ServerChatPlayerDirectory>(Lifetime.Singleton).As<IChatPlayerDirectory>().AsSelf();
                builder.RegisterEntryPoint<ServerChatService>(Lifetime.Singleton).As<IServerChatService>().AsSelf();
                builder.RegisterEntryPoint<PartyService>(Lifetime.Singleton).AsSelf();
            });
            _chat = _world.Container.Resolve<IServerChatService>();
            // Ann and Bob are six metres apart, Cid is sixty metres away on the same island, and
            // Dan stands one metre from Ann but on another island, so distance and location can be
            // told apart.
            Enter(Ann, 1, "Ann", new Vector3(0, 0, 0), LocationsType.TalkingIsland);
            Enter(Bob, 2, "Bob", new Vector3(6, 0, 0), LocationsType.TalkingIsland);
            Enter(Cid, 3, "Cid", new Vector3(60, 0, 0), LocationsType.TalkingIsland);
            Enter(Dan, 4, "Dan", new Vector3(1, 0, 0), LocationsType.GludinIsland);
        }

        /// <summary>
        /// Spawns the hero first and then records his location with the interest service, which is
        /// where chat learns which area a player is in.
        /// </summary>
        private void Enter(PlayerID player, int heroId, string name, Vector3 position, LocationsType location)
        {
            var hero = _world.Spawn(player, heroId, name, position);
            _world.Container.Resolve<LocationInterestService>().ApplyPlayerLocation(player, location, hero);
        }

        /// <summary>
        /// Returns only the rejection; the built message comes back through the out parameter and
        /// the recipients through the caller's list. Leaving sequence null takes the next value of
        /// _sequence (1, 2, 3 and on), so every plain call is a new request in session 7.
        /// </summary>
        private ChatRejectReason Send(PlayerID sender, ChatChannel channel, string text, out ChatMessage message,
            List<PlayerID> recipients = null, string to = "", uint session = 7, uint? sequence = null)
        {
            recipients ??= new List<PlayerID>();
            _chat.TryBuildDispatch(sender, new ChatSendRequest(session, sequence ?? ++_sequence, channel, text, to),
                recipients, out message, out var rejection);
            return rejection;
        }

        private PlayerID[] Recipients(PlayerID sender, ChatChannel channel, string to = "")
        {
            var recipients = new List<PlayerID>();
            // Every channel checked through this helper must accept the line, so a rejection fails
            // the test here instead of yielding an empty array.
            Assert.Equal(ChatRejectReason.None, Send(sender, channel, "hi", out _, recipients, to));
            return recipients.OrderBy(p => p.id).ToArray();
        }

        [Fact]
        public void A_local_line_reaches_the_players_within_ten_metres_and_carries_the_senders_hero()
        {
            var recipients = new List<PlayerID>();
            // Bob at six metres is inside ten and Cid at sixty is not; Dan is left out by location
            // although he is only one metre away.
            Assert.Equal(ChatRejectReason.None, Send(Ann, ChatChannel.Local, "  hello there ", out var message, recipients));

            Assert.Equal(new[] { Ann, Bob }, recipients.OrderBy(p => p.id));
            // The message id is 1 because this is the first line built in a fresh scope, and the
            // text comes back with its surrounding spaces trimmed.
            Assert.Equal((1UL, ChatChannel.Local, 1, "Ann", "hello there"),
                (message.MessageId, message.Channel, message.SenderHeroId, message.SenderName, message.Text));
        }

        [Fact]
        public void Shouts_fill_the_area_whispers_find_one_name_and_party_lines_reach_the_party()
        {
            // A shout reaches everyone on Ann's island, Cid included at sixty metres, but not Dan
            // on another island.
            Assert.Equal(new[] { Ann, Bob, Cid }, Recipients(Ann, ChatChannel.Shout));

            // Whisper names match after trimming and regardless of case, and they reach the named
            // player on any island; the sender is listed as well.
            Assert.Equal(new[] { Ann, Dan }, Recipients(Ann, ChatChannel.Whisper, to: " dan "));
            Send(Ann, ChatChannel.Whisper, "hi", out var whisper, to: "DAN");
            Assert.Equal((4, "Dan"), (whisper.RecipientHeroId, whisper.RecipientName));
            // Whispering to oneself lists the sender once, not twice.
            Assert.Equal(new[] { Ann }, Recipients(Ann, ChatChannel.Whisper, to: "Ann"));
            Assert.Equal(ChatRejectReason.RecipientNotFound, Send(Ann, ChatChannel.Whisper, "hi", out _, to: "Eve"));

            // Ann has no party until the invite below is accepted, so her party line is refused.
            Assert.Equal(ChatRejectReason.NotInParty, Send(Ann, ChatChannel.Party, "hi", out _));
            var party = _world.Container.Resolve<PartyService>();
            // Invite and accept run under RPCContext so PartyService sees the calling player as
            // the one acting.
            using (RPCContext.As(Ann)) party.RequestInvite(Bob);
            using (RPCContext.As(Bob)) party.RequestAccept(PartyService.ClientInvitationId);
            Assert.Equal(new[] { Ann, Bob }, Recipients(Bob, ChatChannel.Party));

            // System is not a channel a player may send on.
            Assert.Equal(ChatRejectReason.InvalidChannel, Send(Ann, ChatChannel.System, "hi", out _));
        }

        [Fact]
        public void A_party_line_reaches_only_the_members_in_the_senders_area()
        {
            var party = _world.Container.Resolve<PartyService>();
            using (RPCContext.As(Ann)) party.RequestInvite(Bob);
            using (RPCContext.As(Bob)) party.RequestAccept(PartyService.ClientInvitationId);
            using (RPCContext.As(Ann)) party.RequestInvite(Dan);
            using (RPCContext.As(Dan)) party.RequestAccept(PartyService.ClientInvitationId);

            // Dan joined the party but stands on another island, so Ann's line skips him and Dan's
            // own line reaches only himself.
            Assert.Equal(new[] { Ann, Bob }, Recipients(Ann, ChatChannel.Party));
            Assert.Equal(new[] { Dan }, Recipients(Dan, ChatChannel.Party));
        }

        [Fact]
        public void Only_a_player_with_a_named_hero_in_a_location_may_speak_and_only_sendable_text()
        {
            // Player 99 was never spawned, so there is no hero to speak as.
            Assert.Equal(ChatRejectReason.InvalidSender, Send(new PlayerID(99), ChatChannel.Local, "hi", out _));
            // A control character (bell) inside the text makes it unsendable.
            Assert.Equal(ChatRejectReason.InvalidText, Send(Ann, ChatChannel.Local, "a\u0007b", out _));

            // The list starts out holding Cid, to show that a refusal empties whatever the caller
            // passed in.
            var recipients = new List<PlayerID> { Cid };
            // Moving Bob to None takes him out of every area, so his shout is refused for lack of
            // a location.
            _world.Container.Resolve<LocationInterestService>().ApplyPlayerLocation(Bob, LocationsType.None);
            Assert.Equal(ChatRejectReason.MissingLocation, Send(Bob, ChatChannel.Shout, "hi", out _, recipients));
            Assert.Empty(recipients);
        }

        [Fact]
        public void Each_channel_has_its_token_bucket_and_each_request_its_own_sequence()
        {
            // Four local lines pass and the fifth is refused, so the local bucket starts with four
            // tokens.
            for (int i = 0; i < 4; i++)
                Assert.Equal(ChatRejectReason.None, Send(Ann, ChatChannel.Local, "hi", out _));
            Assert.Equal(ChatRejectReason.RateLimited, Send(Ann, ChatChannel.Local, "hi", out _));
            // Whispers draw from a bucket of their own; one second brings one local token back.
            Assert.Equal(ChatRejectReason.None, Send(Ann, ChatChannel.Whisper, "hi", out _, to: "Bob"));
            // Sixty frames of engine time make that one second.
            EngineLoop.RunFrames(60);
            Assert.Equal(ChatRejectReason.None, Send(Ann, ChatChannel.Local, "hi", out _));
            Assert.Equal(ChatRejectReason.RateLimited, Send(Ann, ChatChannel.Local, "hi", out _));

            // Ann has not shouted before, yet her second shout is refused, so the shout bucket
            // starts with a single token.
            Assert.Equal(ChatRejectReason.None, Send(Ann, ChatChannel.Shout, "hi", out _));
            Assert.Equal(ChatRejectReason.RateLimited, Send(Ann, ChatChannel.Shout, "hi", out _));

            // Sequence 0, or session 0, is refused as a duplicate even on Bob's very first line.
            Assert.Equal(ChatRejectReason.DuplicateRequest, Send(Bob, ChatChannel.Local, "hi", out _, sequence: 0));
            Assert.Equal(ChatRejectReason.DuplicateRequest, Send(Bob, ChatChannel.Local, "hi", out _, session: 0));
            // Sequence 50 passes once and is refused when it is sent again in the same session.
            Assert.Equal(ChatRejectReason.None, Send(Bob, ChatChannel.Local, "hi", out _, sequence: 50));
            Assert.Equal(ChatRejectReason.DuplicateRequest, Send(Bob, ChatChannel.Local, "hi", out _, sequence: 50));
            // A new session (a reconnected client) starts its sequences over.
            Assert.Equal(ChatRejectReason.None, Send(Bob, ChatChannel.Local, "hi", out _, session: 8, sequence: 1));
        }
    }
}
