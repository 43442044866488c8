/*
 * Runs party management on both server and client. The server checks player commands (invite,
 * accept, decline, leave, kick, leader transfer, assist), keeps per-player invitations, rate
 * windows and assist targets, and leaves membership to a PartySessionRegistry. The client keeps
 * static snapshot, invitation and vitals state that target RPCs overwrite, then raises static
 * events. Request methods send server RPCs whose static handlers reach this instance through
 * Current, so Initialize must run before commands arrive. Changes that pass the checks go to every
 * member through SyncParty, while vitals changes are only marked dirty and Tick sends them later,
 * throttled.
 */
using System.Collections.Generic;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Transports;
using Server.LocationInterest;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Object = UnityEngine.Object;

namespace Server.Party
{
    public sealed class PartyService : IInitializable, ITickable, System.IDisposable
    {
        /// <summary>
        /// Client-side vitals per party member from the last vitals RPC. ApplyClientPartyVitals
        /// replaces the whole cache, and snapshot, clear and reset paths empty it, so a lookup
        /// succeeds only after vitals for the current party have arrived.
        /// </summary>
        static readonly Dictionary<PlayerID, PartyMemberVitals> CLIENT_MEMBER_VITALS = new Dictionary<PlayerID, PartyMemberVitals>();

        /// <summary>
        /// Each Invitation gets ExpiresAt as its creation time plus this value, on
        /// Time.unscaledTime. HandleAccept compares that time on accept, and nothing else removes
        /// expired entries.
        /// </summary>
        public const float INVITATION_LIFETIME_SECONDS = 20f;
        /// <summary>
        /// Rate windows are fixed, not sliding: a window opens at a sender's first request and
        /// resets once 5 seconds have passed. Within one window a sender gets 12 general commands
        /// and, counted separately, 20 assist commands.
        /// </summary>
        const float REQUEST_WINDOW_SECONDS = 5f;
        const float VITALS_SYNC_INTERVAL_SECONDS = 0.2f;
        const int MAX_REQUESTS_PER_WINDOW = 12;
        const int MAX_ASSIST_REQUESTS_PER_WINDOW = 20;

        readonly NetworkManager _networkManager;
        readonly PlayerLocationRegistry _playerLocations;
        /// <summary>
        /// Owns membership, leader and version; this class only reads PartyState and changes it
        /// through registry calls.
        /// </summary>
        readonly PartySessionRegistry _registry = new PartySessionRegistry();
        /// <summary>
        /// Keyed by the invited player, so a second invite to the same target replaces the first
        /// and each player holds at most one pending invitation.
        /// </summary>
        readonly Dictionary<PlayerID, Invitation> _invitations = new Dictionary<PlayerID, Invitation>();
        /// <summary>
        /// Assist traffic has its own windows so frequent target updates do not use up the quota
        /// for party commands.
        /// </summary>
        readonly Dictionary<PlayerID, RequestWindow> _requestWindows = new Dictionary<PlayerID, RequestWindow>();
        readonly Dictionary<PlayerID, RequestWindow> _assistRequestWindows = new Dictionary<PlayerID, RequestWindow>();
        /// <summary>
        /// The last target each member published that passed validation, read when another member
        /// asks to assist that member.
        /// </summary>
        readonly Dictionary<PlayerID, AssistTarget> _assistTargets = new Dictionary<PlayerID, AssistTarget>();
        /// <summary>
        /// Scratch list reused by RemoveDisconnectedPlayer so invitations are not removed from
        /// _invitations while it is being enumerated.
        /// </summary>
        readonly List<PlayerID> _invitationTargetBuffer = new List<PlayerID>();
        /// <summary>
        /// A set, so many vitals notifications for one party within a throttle interval collapse
        /// into a single send.
        /// </summary>
        readonly HashSet<uint> _dirtyVitalsParties = new HashSet<uint>();
        /// <summary>
        /// Copy of the dirty set, which lets Tick clear the set before sending.
        /// </summary>
        readonly List<uint> _dirtyVitalsPartyBuffer = new List<uint>();
        /// <summary>
        /// Eight slots, matching the member cap in HandleInvite and the Min(...,8) clamps. It is
        /// reused for every party, and each RPC sends the whole array with a count, so entries past
        /// the count are left over from earlier parties.
        /// </summary>
        readonly PartyMemberVitalsNetworkState[] _vitalsBuffer = new PartyMemberVitalsNetworkState[8];

        /// <summary>
        /// Starts at 1 because the client and RequestAccept/RequestDecline treat 0 as no
        /// invitation.
        /// </summary>
        uint _nextInvitationId = 1;
        /// <summary>
        /// Client-side counters for outgoing command and assist sequences. The server drops
        /// sequence 0, so the counters never produce it.
        /// </summary>
        uint _clientSequence;
        uint _clientAssistSequence;
        /// <summary>
        /// Client-side record of the last assist target sent, used by RequestUpdateAssistTarget to
        /// skip repeat RPCs. _hasPublishedAssistTarget tells a real None apart from nothing sent
        /// yet.
        /// </summary>
        PartyAssistTargetType _publishedAssistTargetType;
        EnemyIdentity _publishedAssistEnemy;
        HeroIdentity _publishedAssistHero;
        bool _hasPublishedAssistTarget;
        /// <summary>
        /// Unscaled time before which Tick sends no vitals.
        /// </summary>
        float _nextVitalsSyncAt;

        /// <summary>
        /// Static handle that the static Rpc methods use to reach the service; Initialize sets it,
        /// and Dispose clears it only when it still points here.
        /// </summary>
        public static PartyService Current { get; private set; }
        /// <summary>
        /// Client view of the current party; the default value, with PartyId 0, means no party.
        /// </summary>
        public static PartyClientSnapshot ClientSnapshot { get; private set; }
        /// <summary>
        /// The one pending invitation on this client; 0 means none.
        /// </summary>
        public static uint ClientInvitationId { get; private set; }
        public static PlayerID ClientInviter { get; private set; }
        public static event System.Action<PartyClientSnapshot> OnPartySnapshotChanged;
        public static event System.Action<uint, PlayerID> OnInvitationReceived;
        public static event System.Action<PartyRejectReason> OnCommandRejected;
        public static event System.Action<PlayerID> OnPartyMemberVitalsChanged;
        public static event System.Action<PartyAssistResult, PartyAssistTargetType, EnemyIdentity, HeroIdentity>
            OnAssistResolved;

        public PartyService(NetworkManager networkManager, PlayerLocationRegistry playerLocations)
        {
            _networkManager = networkManager;
            _playerLocations = playerLocations;
        }

        /// <summary>
        /// Sets Current before subscribing so network callbacks that run afterwards find the
        /// service. It then resets all static client state so nothing from an earlier session
        /// remains.
        /// </summary>
        public void Initialize()
        {
            Current = this;
            if (_networkManager != null)
            {
                _networkManager.onPlayerLeft += HandlePlayerLeft;
                _networkManager.onClientConnectionState += HandleClientConnectionState;
            }

            ClientSnapshot = default;
            ClearClientInvitation();
            ClearClientVitals();
        }

        /// <summary>
        /// Runs only on the server, at most once every 0.2 s of unscaled time, and only when some
        /// party is dirty. For example, notifications at 1.00 s and 1.05 s after a send at 0.90 s
        /// are both sent by the first Tick at or after 1.10 s.
        /// </summary>
        public void Tick()
        {
            if (_networkManager == null || !_networkManager.isServer || _dirtyVitalsParties.Count == 0 ||
                Time.unscaledTime < _nextVitalsSyncAt)
            {
                return;
            }

            // Sets the next send time before sending, so the interval is measured from this send.
            _nextVitalsSyncAt = Time.unscaledTime + VITALS_SYNC_INTERVAL_SECONDS;
            _dirtyVitalsPartyBuffer.Clear();
            foreach (var partyId in _dirtyVitalsParties)
            {
                _dirtyVitalsPartyBuffer.Add(partyId);
            }

            // The set is cleared before the copy is processed. Ids that disappear from the
            // registry in between are skipped by TryGet.
            _dirtyVitalsParties.Clear();
            for (int i = 0; i < _dirtyVitalsPartyBuffer.Count; i++)
            {
                if (_registry.TryGet(_dirtyVitalsPartyBuffer[i], out var party))
                    SyncPartyVitals(party, false);
            }
        }

        /// <summary>
        /// Always unsubscribes, but resets static client state only if this instance is still
        /// Current. A newer service that has already replaced it keeps its state.
        /// </summary>
        public void Dispose()
        {
            if (_networkManager != null)
            {
                _networkManager.onPlayerLeft -= HandlePlayerLeft;
                _networkManager.onClientConnectionState -= HandleClientConnectionState;
            }

            if (!ReferenceEquals(Current, this))
                return;

            ResetClientParty();
            Current = null;
            ClientSnapshot = default;
            ClearClientInvitation();
            ClearClientVitals();
            _dirtyVitalsParties.Clear();
            _dirtyVitalsPartyBuffer.Clear();
            _assistRequestWindows.Clear();
            _assistTargets.Clear();
        }

        /// <summary>
        /// On the server a departing player is fully removed. On the client, a departure of the
        /// local player resets everything, and a departure of another member prunes the local
        /// snapshot at once without waiting for the server.
        /// </summary>
        void HandlePlayerLeft(PlayerID player, bool asServer)
        {
            if (asServer)
            {
                RemoveDisconnectedPlayer(player);
                return;
            }

            if (_networkManager != null && player == _networkManager.localPlayer)
            {
                ResetClientParty();
                return;
            }

            var snapshot = ClientSnapshot;
            var members = snapshot.Members;
            if (snapshot.PartyId == 0u || members == null || System.Array.IndexOf(members, player) < 0)
            {
                return;
            }

            // Only the departed member's cached vitals are dropped here; the others stay until the
            // next vitals RPC.
            CLIENT_MEMBER_VITALS.Remove(player);
            // With two or fewer members listed, the client treats the party as gone after one
            // leaves and resets it entirely.
            if (members.Length <= 2)
            {
                ResetClientParty();
                return;
            }

            // Example: members [A,B,C] with leader B, and B leaves, gives [A,C]. The leader then
            // falls back to A, the first remaining member, and the version number stays the same.
            var nextMembers = new PlayerID[members.Length - 1];
            int nextIndex = 0;
            for (int i = 0; i < members.Length; i++)
            {
                if (members[i] != player)
                    nextMembers[nextIndex++] = members[i];
            }

            PlayerID nextLeader = snapshot.Leader == player ? nextMembers[0] : snapshot.Leader;
            ClientSnapshot = new PartyClientSnapshot(snapshot.PartyId, snapshot.Version, nextLeader, nextMembers);
            OnPartySnapshotChanged?.Invoke(ClientSnapshot);
        }

        /// <summary>
        /// A disconnect clears client party state because no further target RPCs will arrive to do
        /// it.
        /// </summary>
        void HandleClientConnectionState(ConnectionState state)
        {
            if (state == ConnectionState.Disconnecting)
                ResetClientParty();
        }

        /// <summary>
        /// Static so both instance and RPC paths can call it. It raises the change event with the
        /// default snapshot so listeners see PartyId 0, and clears the assist memo through Current
        /// when one exists.
        /// </summary>
        static void ResetClientParty()
        {
            ClientSnapshot = default;
            ClearClientInvitation();
            ClearClientVitals();
            Current?.ClearPublishedAssistTarget();
            OnPartySnapshotChanged?.Invoke(ClientSnapshot);
        }

        /// <summary>
        /// Server only, and ignored for players outside a party. The vitals are sent later by Tick,
        /// not here.
        /// </summary>
        public void NotifyVitalsChanged(PlayerID player)
        {
            if (_networkManager == null || !_networkManager.isServer ||
                !_registry.TryGetByPlayer(player, out var party))
                return;

            _dirtyVitalsParties.Add(party.Id);
        }

        public static bool TryGetClientMemberVitals(PlayerID player, out PartyMemberVitals vitals)
        {
            return CLIENT_MEMBER_VITALS.TryGetValue(player, out vitals);
        }

        /// <summary>
        /// Clears the invitation only when the id matches the pending one, so expiring an older
        /// invitation cannot erase a newer one; id 0 is ignored.
        /// </summary>
        public static void ExpireClientInvitation(uint invitationId)
        {
            if (invitationId == 0 || ClientInvitationId != invitationId)
            {
                return;
            }

            ClearClientInvitation();
        }

        /// <summary>
        /// Returns true once the RPC is sent, not when the server accepts it. Rejections come back
        /// through OnCommandRejected.
        /// </summary>
        public bool RequestInvite(PlayerID target)
        {
            if (!CanSendClientCommand())
                return false;

            uint sequence = NextClientSequence();
            Rpc.RequestInviteServerRpc(target, sequence);
            return true;
        }

        /// <summary>
        /// Clears the local invitation right after sending, without waiting for the server's
        /// answer. If the server rejects, the invitation is not restored.
        /// </summary>
        public bool RequestAccept(uint invitationId)
        {
            if (!CanSendClientCommand() || invitationId == 0)
                return false;

            Rpc.RequestAcceptServerRpc(invitationId, NextClientSequence());
            ClearClientInvitation();
            return true;
        }

        public bool RequestDecline(uint invitationId)
        {
            if (!CanSendClientCommand() || invitationId == 0)
                return false;

            Rpc.RequestDeclineServerRpc(invitationId, NextClientSequence());
            ClearClientInvitation();
            return true;
        }

        public bool RequestLeave()
        {
            if (!CanSendClientCommand())
                return false;

            Rpc.RequestLeaveServerRpc(NextClientSequence());
            return true;
        }

        public bool RequestKick(PlayerID member)
        {
            if (!CanSendClientCommand())
                return false;

            Rpc.RequestKickServerRpc(member, NextClientSequence());
            return true;
        }

        public bool RequestTransferLeader(PlayerID member)
        {
            if (!CanSendClientCommand())
                return false;

            Rpc.RequestTransferLeaderServerRpc(member, NextClientSequence());
            return true;
        }

        /// <summary>
        /// If an enemy is given it wins over a hero, and with neither the type is None. A call that
        /// repeats the last published target returns true without sending. The memo is updated as
        /// soon as the RPC is sent, even though the server may later discard the target without a
        /// reply.
        /// </summary>
        public bool RequestUpdateAssistTarget(EnemyIdentity enemy, HeroIdentity hero)
        {
            if (!CanSendClientCommand() || ClientSnapshot.PartyId == 0)
                return false;

            PartyAssistTargetType targetType = enemy != null
                ? PartyAssistTargetType.Enemy
                : hero != null
                    ? PartyAssistTargetType.Hero
                    : PartyAssistTargetType.None;

            if (_hasPublishedAssistTarget && targetType == _publishedAssistTargetType &&
                enemy == _publishedAssistEnemy && hero == _publishedAssistHero)
                return true;

            Rpc.UpdateAssistTargetServerRpc((byte)targetType, enemy, hero, NextAssistSequence());
            _publishedAssistTargetType = targetType;
            _publishedAssistEnemy = enemy;
            _publishedAssistHero = hero;
            _hasPublishedAssistTarget = true;
            return true;
        }

        /// <summary>
        /// Needs a local snapshot with a party; the outcome arrives through OnAssistResolved.
        /// </summary>
        public bool RequestAssist(PlayerID member)
        {
            if (!CanSendClientCommand() || ClientSnapshot.PartyId == 0)
                return false;

            Rpc.RequestAssistServerRpc(member, NextAssistSequence());
            return true;
        }

        public bool TryGetMembership(PlayerID player, out uint partyId, out float joinedAt)
        {
            return _registry.TryGetMembership(player, out partyId, out joinedAt);
        }

        /// <summary>
        /// With requireCurrentArea, only members in the player's current area are collected.
        /// </summary>
        public bool TryCollectMembers(PlayerID player, List<PlayerID> recipients, bool includePlayer = true,
            bool requireCurrentArea = false)
        {
            // Registry collection comes first; whether it empties recipients first is up to the
            // registry.
            if (!_registry.TryCollectMembers(player, recipients, includePlayer))
                return false;

            // The area filter keeps members whose location equals the player's. Example: with
            // includePlayer false and nobody else in the same area, the list ends up empty and the
            // method returns false.
            if (requireCurrentArea)
            {
                var area = _playerLocations.Get(player);
                recipients.RemoveAll(member => _playerLocations.Get(member) != area);
            }

            return recipients.Count > 0;
        }

        public bool TryGetParty(uint partyId, out PartyState party)
        {
            return _registry.TryGet(partyId, out party);
        }

        /// <summary>
        /// Clears every per-player server record, then any invitations this player sent, then party
        /// membership. If the party is disbanded, its remaining members are cleared; otherwise the
        /// survivors receive a new snapshot.
        /// </summary>
        public void RemoveDisconnectedPlayer(PlayerID player)
        {
            _invitations.Remove(player);
            _requestWindows.Remove(player);
            _assistRequestWindows.Remove(player);
            _assistTargets.Remove(player);
            _invitationTargetBuffer.Clear();

            // Done in two passes because a dictionary cannot have entries removed while it is
            // enumerated.
            foreach (var pair in _invitations)
            {
                if (pair.Value.Inviter == player)
                    _invitationTargetBuffer.Add(pair.Key);
            }

            for (int i = 0; i < _invitationTargetBuffer.Count; i++)
            {
                _invitations.Remove(_invitationTargetBuffer[i]);
            }

            // A player with no party stops here, after the per-player cleanup.
            if (!_registry.TryRemove(player, out var party, out bool disbanded))
                return;

            if (disbanded)
            {
                RemoveAssistTargets(party);
                ClearDisbandedMember(party);
            }
            else
            {
                SyncParty(party);
            }
        }

        /// <summary>
        /// Sends no reply on any path. Rate-limited updates are dropped. Senders outside a party
        /// and invalid targets lose their stored target, None clears it explicitly, and only a
        /// valid Enemy or Hero target is stored.
        /// </summary>
        void HandleUpdateAssistTarget(PlayerID sender, PartyAssistTargetType type, EnemyIdentity enemy,
            HeroIdentity hero, uint sequence)
        {
            if (!ValidateAssistRequest(sender, sequence))
                return;

            if (!_registry.TryGetByPlayer(sender, out _))
            {
                _assistTargets.Remove(sender);
                return;
            }

            if (!TryValidateAssistTarget(type, enemy, hero, out var target))
            {
                _assistTargets.Remove(sender);
                return;
            }

            if (type == PartyAssistTargetType.None)
            {
                _assistTargets.Remove(sender);
                return;
            }

            _assistTargets[sender] = target;
        }

        /// <summary>
        /// Answers every failure with a specific result, checked in this order: rate limit, same
        /// party, member availability, then the member's stored target. A stored target is checked
        /// again because the enemy or hero may have died or despawned since it was published, and a
        /// stale entry is removed.
        /// </summary>
        void HandleAssist(PlayerID sender, PlayerID member, uint sequence)
        {
            if (!ValidateAssistRequest(sender, sequence))
            {
                SendAssistResult(sender, PartyAssistResult.RateLimited, default);
                return;
            }

            if (sender == member ||
                !_registry.TryGetByPlayer(sender, out var party) ||
                !PartySessionRegistry.Contains(party, member))
            {
                SendAssistResult(sender, PartyAssistResult.NotInSameParty, default);
                return;
            }

            if (!IsPlayerAvailable(member))
            {
                SendAssistResult(sender, PartyAssistResult.MemberUnavailable, default);
                return;
            }

            if (!_assistTargets.TryGetValue(member, out var storedTarget) ||
                !TryValidateAssistTarget(storedTarget.Type, storedTarget.Enemy, storedTarget.Hero, out storedTarget))
            {
                _assistTargets.Remove(member);
                SendAssistResult(sender, PartyAssistResult.TargetUnavailable, default);
                return;
            }

            SendAssistResult(sender, PartyAssistResult.Success, storedTarget);
        }

        /// <summary>
        /// None needs both references null. Enemy and Hero each need exactly the matching
        /// reference, spawned on the server with hp above zero. Any other byte value cast from a
        /// client falls to false. The out target is filled even when the method returns false.
        /// </summary>
        static bool TryValidateAssistTarget(PartyAssistTargetType type, EnemyIdentity enemy, HeroIdentity hero,
            out AssistTarget target)
        {
            target = new AssistTarget
            {
                Type = type,
                Enemy = enemy,
                Hero = hero
            };

            return type switch
            {
                PartyAssistTargetType.None => enemy == null && hero == null,
                PartyAssistTargetType.Enemy => enemy != null &&
                    enemy.isServer &&
                    enemy.isSpawned &&
                    hero == null &&
                    enemy.EnemyStatus != null &&
                    enemy.EnemyStatus.status.hp > 0,
                PartyAssistTargetType.Hero => hero != null &&
                    hero.isServer &&
                    hero.isSpawned &&
                    enemy == null &&
                    hero.PlayerStatus != null &&
                    hero.PlayerStatus.statusCal.hp > 0,
                _ => false
            };
        }

        /// <summary>
        /// On a host, where the recipient is the server's own player and a client is also running,
        /// the result is raised locally instead of through a target RPC.
        /// </summary>
        void SendAssistResult(PlayerID recipient, PartyAssistResult result, AssistTarget target)
        {
            if (recipient == PlayerID.Server && _networkManager != null && _networkManager.isClient)
            {
                ApplyAssistResult(result, target.Type, target.Enemy, target.Hero);
                return;
            }

            Rpc.ResolveAssistTargetRpc(recipient, (byte)result, (byte)target.Type, target.Enemy, target.Hero);
        }

        /// <summary>
        /// Checks run in this order: rate limit, self-invite, availability of both players, target
        /// already in a party, then leader rights and the eight-member cap when the sender is in a
        /// party. If the sender has no party, PartyId stays 0 and a party is created on accept.
        /// </summary>
        void HandleInvite(PlayerID sender, PlayerID target, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
            {
                return;
            }

            if (sender == target)
            {
                LogInviteRejected(sender, target, sequence, PartyRejectReason.InvalidRequest);
                Reject(sender, PartyRejectReason.InvalidRequest);
                return;
            }

            if (!IsPlayerAvailable(sender) || !IsPlayerAvailable(target))
            {
                LogInviteRejected(sender, target, sequence, PartyRejectReason.PlayerUnavailable);
                Reject(sender, PartyRejectReason.PlayerUnavailable);
                return;
            }

            if (_registry.TryGetByPlayer(target, out _))
            {
                LogInviteRejected(sender, target, sequence, PartyRejectReason.AlreadyInParty);
                Reject(sender, PartyRejectReason.AlreadyInParty);
                return;
            }

            uint partyId = 0;
            if (_registry.TryGetByPlayer(sender, out var senderParty))
            {
                if (senderParty.Leader != sender)
                {
                    LogInviteRejected(sender, target, sequence, PartyRejectReason.NotLeader);
                    Reject(sender, PartyRejectReason.NotLeader);
                    return;
                }

                if (senderParty.Members.Count >= 8)
                {
                    LogInviteRejected(sender, target, sequence, PartyRejectReason.PartyFull);
                    Reject(sender, PartyRejectReason.PartyFull);
                    return;
                }

                partyId = senderParty.Id;
            }

            // The invitation is stored before the target is notified; the target keeps only the
            // newest invitation.
            float now = Time.unscaledTime;
            uint invitationId = AllocateInvitationId();
            _invitations[target] = new Invitation
            {
                Id = invitationId,
                Inviter = sender,
                PartyId = partyId,
                ExpiresAt = now + INVITATION_LIFETIME_SECONDS
            };

            Rpc.ReceiveInvitationTargetRpc(target, invitationId, sender);
        }

        static void LogInviteRejected(PlayerID sender, PlayerID target, uint sequence, PartyRejectReason reason)
        {
        }

        /// <summary>
        /// The invitation is removed before any other check, so a failed accept (expired,
        /// unavailable, inviter no longer leader) still uses it up. With an existing inviter party
        /// the sender is added; otherwise the inviter and the sender form a new party.
        /// </summary>
        void HandleAccept(PlayerID sender, uint invitationId, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
            {
                return;
            }

            if (!_invitations.Remove(sender, out var invitation) || invitation.Id != invitationId)
            {
                Reject(sender, PartyRejectReason.InvitationMissing);
                return;
            }

            if (Time.unscaledTime > invitation.ExpiresAt)
            {
                Reject(sender, PartyRejectReason.InvitationExpired);
                return;
            }

            if (!IsPlayerAvailable(sender) || !IsPlayerAvailable(invitation.Inviter) ||
                _registry.TryGetByPlayer(sender, out _))
            {
                Reject(sender, PartyRejectReason.PlayerUnavailable);
                return;
            }

            float now = Time.unscaledTime;
            PartyState party;
            if (_registry.TryGetByPlayer(invitation.Inviter, out var inviterParty))
            {
                // An invitation made before the inviter had a party (PartyId 0) still succeeds if
                // the inviter now leads a party. One tied to a specific party fails once the
                // inviter leads a different party.
                if (inviterParty.Leader != invitation.Inviter ||
                    (invitation.PartyId != 0 && invitation.PartyId != inviterParty.Id))
                {
                    Reject(sender, PartyRejectReason.InvitationMissing);
                    return;
                }

                if (!_registry.TryAdd(inviterParty.Id, sender, now, out party))
                {
                    Reject(sender, PartyRejectReason.PartyFull);
                    return;
                }
            }
            else if (!_registry.TryCreate(invitation.Inviter, sender, now, out party))
            {
                Reject(sender, PartyRejectReason.InvalidRequest);
                return;
            }

            SyncParty(party);
        }

        /// <summary>
        /// The invitation is removed only when the id matches, so a stale decline cannot cancel a
        /// newer invitation; a successful decline gets no reply.
        /// </summary>
        void HandleDecline(PlayerID sender, uint invitationId, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
            {
                return;
            }

            if (!_invitations.TryGetValue(sender, out var invitation) || invitation.Id != invitationId)
            {
                Reject(sender, PartyRejectReason.InvitationMissing);
                return;
            }

            _invitations.Remove(sender);
        }

        /// <summary>
        /// The leaver's assist target and client party view are cleared first. A disband then
        /// clears all remaining members; otherwise the rest are sent a new snapshot.
        /// </summary>
        void HandleLeave(PlayerID sender, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
            {
                return;
            }

            if (!_registry.TryRemove(sender, out var party, out bool disbanded))
            {
                Reject(sender, PartyRejectReason.InvalidRequest);
                return;
            }

            _assistTargets.Remove(sender);
            Rpc.ClearPartyTargetRpc(sender);

            if (disbanded)
            {
                RemoveAssistTargets(party);
                ClearDisbandedMember(party);
            }
            else
            {
                SyncParty(party);
            }
        }

        /// <summary>
        /// Every failed precondition, including self-kick and a target outside the party, is
        /// reported as NotLeader.
        /// </summary>
        void HandleKick(PlayerID sender, PlayerID target, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
            {
                return;
            }

            if (sender == target ||
                !_registry.TryGetByPlayer(sender, out var party) ||
                party.Leader != sender ||
                !PartySessionRegistry.Contains(party, target))
            {
                Reject(sender, PartyRejectReason.NotLeader);
                return;
            }

            // The return value is not checked because the target's membership was confirmed just
            // above; party is reassigned to what the removal returns.
            _registry.TryRemove(target, out party, out bool disbanded);
            _assistTargets.Remove(target);
            Rpc.ClearPartyTargetRpc(target);

            if (disbanded)
            {
                RemoveAssistTargets(party);
                ClearDisbandedMember(party);
            }
            else
            {
                SyncParty(party);
            }
        }

        /// <summary>
        /// The registry decides whether the sender leads and whether the target qualifies; any
        /// failure is reported as NotLeader.
        /// </summary>
        void HandleTransferLeader(PlayerID sender, PlayerID target, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
            {
                return;
            }

            if (!_registry.TryTransferLeader(sender, target, out var party))
            {
                Reject(sender, PartyRejectReason.NotLeader);
                return;
            }

            SyncParty(party);
        }

        /// <summary>
        /// Server only, and sequence 0 is dropped without a reply. Example: a request at t=0 opens
        /// a window with count 1, and later requests with rising sequences are accepted until the
        /// count reaches 12. A 13th request, or a sequence at or below the last one, is rejected as
        /// RateLimited until a request arrives at t≥5 and opens a new window that accepts any
        /// nonzero sequence.
        /// </summary>
        bool ValidateRequest(PlayerID sender, uint sequence)
        {
            if (_networkManager == null || !_networkManager.isServer || sequence == 0)
            {
                return false;
            }

            float now = Time.unscaledTime;
            // A new window also starts after the wrap from MaxValue to 1 done by
            // NextClientSequence, but only once the old window has expired.
            if (!_requestWindows.TryGetValue(sender, out var window) || now - window.StartedAt >= REQUEST_WINDOW_SECONDS)
            {
                _requestWindows[sender] = new RequestWindow
                {
                    LastSequence = sequence,
                    StartedAt = now,
                    Count = 1
                };
                return true;
            }

            if (sequence <= window.LastSequence || window.Count >= MAX_REQUESTS_PER_WINDOW)
            {
                Reject(sender, PartyRejectReason.RateLimited);
                return false;
            }

            // RequestWindow is a struct copied out of the dictionary, so the updated copy must be
            // written back.
            window.LastSequence = sequence;
            window.Count++;
            _requestWindows[sender] = window;
            return true;
        }

        /// <summary>
        /// Same window rules as ValidateRequest with a limit of 20, but sends no rejection;
        /// HandleAssist reports RateLimited itself and HandleUpdateAssistTarget stays silent.
        /// </summary>
        bool ValidateAssistRequest(PlayerID sender, uint sequence)
        {
            if (_networkManager == null || !_networkManager.isServer || sequence == 0)
            {
                return false;
            }

            float now = Time.unscaledTime;
            if (!_assistRequestWindows.TryGetValue(sender, out var window) ||
                now - window.StartedAt >= REQUEST_WINDOW_SECONDS)
            {
                _assistRequestWindows[sender] = new RequestWindow
                {
                    LastSequence = sequence,
                    StartedAt = now,
                    Count = 1
                };
                return true;
            }

            if (sequence <= window.LastSequence || window.Count >= MAX_ASSIST_REQUESTS_PER_WINDOW)
            {
                return false;
            }

            window.LastSequence = sequence;
            window.Count++;
            _assistRequestWindows[sender] = window;
            return true;
        }

        /// <summary>
        /// A player counts as available only with a hero that is spawned on the server and has a
        /// PlayerStatus.
        /// </summary>
        bool IsPlayerAvailable(PlayerID player)
        {
            return PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out var hero) &&
                hero != null &&
                hero.isServer &&
                hero.isSpawned &&
                hero.PlayerStatus != null;
        }

        /// <summary>
        /// Builds one member array and sends the same array to each member. It then sends a
        /// reliable vitals snapshot, because applying the party snapshot on a client wipes its
        /// vitals cache.
        /// </summary>
        void SyncParty(PartyState party)
        {
            if (party == null)
            {
                return;
            }

            var members = new PlayerID[party.Members.Count];
            for (int i = 0; i < members.Length; i++)
            {
                members[i] = party.Members[i].Player;
            }

            for (int i = 0; i < members.Length; i++)
            {
                Rpc.ApplyPartySnapshotTargetRpc(members[i], party.Id, party.Version, party.Leader, members);
            }

            SyncPartyVitals(party, true);
        }

        /// <summary>
        /// The first pass fills the shared buffer for up to eight members, zeroing vitals for
        /// members with no hero or no status. The second pass sends the whole buffer to each
        /// member. reliable picks the ReliableOrdered snapshot RPC over the UnreliableSequenced
        /// update.
        /// </summary>
        void SyncPartyVitals(PartyState party, bool reliable)
        {
            int memberCount = Mathf.Min(party.Members.Count, 8);
            for (int i = 0; i < memberCount; i++)
            {
                PlayerID player = party.Members[i].Player;
                _vitalsBuffer[i].Player = player;

                if (!PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out var hero) || hero == null)
                {
                    _vitalsBuffer[i].CurrentHp = 0;
                    _vitalsBuffer[i].MaximumHp = 0;
                    _vitalsBuffer[i].CurrentMp = 0;
                    _vitalsBuffer[i].MaximumMp = 0;
                    continue;
                }

                PlayerStatus status = hero.PlayerStatus;
                if (status == null)
                {
                    _vitalsBuffer[i].CurrentHp = 0;
                    _vitalsBuffer[i].MaximumHp = 0;
                    _vitalsBuffer[i].CurrentMp = 0;
                    _vitalsBuffer[i].MaximumMp = 0;
                    continue;
                }

                _vitalsBuffer[i].CurrentHp = status.statusCal.hp;
                _vitalsBuffer[i].MaximumHp = status.hpMax;
                _vitalsBuffer[i].CurrentMp = status.statusCal.mp;
                _vitalsBuffer[i].MaximumMp = status.mpMax;
            }

            for (int targetIndex = 0; targetIndex < memberCount; targetIndex++)
            {
                if (reliable)
                {
                    Rpc.ApplyPartyVitalsSnapshotTargetRpc(_vitalsBuffer[targetIndex].Player, party.Id, memberCount,
                        _vitalsBuffer);
                }
                else
                {
                    Rpc.UpdatePartyVitalsTargetRpc(_vitalsBuffer[targetIndex].Player, party.Id, memberCount,
                        _vitalsBuffer);
                }
            }
        }

        /// <summary>
        /// Sends a clear RPC to each member still listed in the party that the registry returned.
        /// </summary>
        static void ClearDisbandedMember(PartyState party)
        {
            if (party == null)
                return;

            for (int i = 0; i < party.Members.Count; i++)
            {
                Rpc.ClearPartyTargetRpc(party.Members[i].Player);
            }
        }

        void RemoveAssistTargets(PartyState party)
        {
            if (party == null)
                return;

            for (int i = 0; i < party.Members.Count; i++)
                _assistTargets.Remove(party.Members[i].Player);
        }

        /// <summary>
        /// Reasons travel as a byte and are cast back on the client.
        /// </summary>
        static void Reject(PlayerID target, PartyRejectReason reason)
        {
            Rpc.RejectPartyCommandTargetRpc(target, (byte)reason);
        }

        bool CanSendClientCommand()
        {
            return _networkManager != null && _networkManager.isClient;
        }

        /// <summary>
        /// Wraps from uint.MaxValue to 1 and never produces 0, which the server drops. Example:
        /// 4294967295 becomes 1.
        /// </summary>
        uint NextClientSequence()
        {
            _clientSequence = _clientSequence == uint.MaxValue ? 1u : _clientSequence + 1u;
            return _clientSequence;
        }

        uint NextAssistSequence()
        {
            _clientAssistSequence = _clientAssistSequence == uint.MaxValue ? 1u : _clientAssistSequence + 1u;
            return _clientAssistSequence;
        }

        /// <summary>
        /// Skips 0 after the counter overflows, because 0 means no invitation on the client.
        /// </summary>
        uint AllocateInvitationId()
        {
            if (_nextInvitationId == 0)
            {
                _nextInvitationId = 1;
            }

            return _nextInvitationId++;
        }

        static void ClearClientInvitation()
        {
            ClientInvitationId = 0;
            ClientInviter = default;
        }

        static void ClearClientVitals()
        {
            CLIENT_MEMBER_VITALS.Clear();
        }

        /// <summary>
        /// After a reset the next RequestUpdateAssistTarget is sent even if it names the same
        /// target as before.
        /// </summary>
        void ClearPublishedAssistTarget()
        {
            _publishedAssistTargetType = PartyAssistTargetType.None;
            _publishedAssistEnemy = null;
            _publishedAssistHero = null;
            _hasPublishedAssistTarget = false;
        }

        static void ApplyAssistResult(PartyAssistResult result, PartyAssistTargetType type,
            EnemyIdentity enemy, HeroIdentity hero)
        {
            OnAssistResolved?.Invoke(result, type, enemy, hero);
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
        static void LogInviteTrace(string message)
        {
            Debug.Log($"[PartyInviteTrace] {message}");
        }

        /// <summary>
        /// PartyId 0 means the inviter had no party when the invitation was made.
        /// </summary>
        struct Invitation
        {
            public uint Id;
            public PlayerID Inviter;
            public uint PartyId;
            public float ExpiresAt;
        }

        /// <summary>
        /// Tracks one sender's fixed rate window: when it opened, how many requests it has counted
        /// and the highest sequence accepted.
        /// </summary>
        struct RequestWindow
        {
            public uint LastSequence;
            public float StartedAt;
            public int Count;
        }

        /// <summary>
        /// Holds whatever references the sender supplied; validation happens again each time it is
        /// read.
        /// </summary>
        struct AssistTarget
        {
            public PartyAssistTargetType Type;
            public EnemyIdentity Enemy;
            public HeroIdentity Hero;
        }

        /// <summary>
        /// Static RPC entry points. Server RPCs take the sender from RPCInfo rather than from
        /// arguments, and requireOwnership false lets any client call them. Target RPCs run on the
        /// named client and overwrite its static state.
        /// </summary>
        internal abstract class Rpc
        {
            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void UpdateAssistTargetServerRpc(byte targetType, EnemyIdentity enemy, HeroIdentity hero,
                uint sequence, RPCInfo info = default)
            {
                Current?.HandleUpdateAssistTarget(info.sender, (PartyAssistTargetType)targetType, enemy, hero,
                    sequence);
            }

            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void RequestAssistServerRpc(PlayerID member, uint sequence, RPCInfo info = default)
            {
                Current?.HandleAssist(info.sender, member, sequence);
            }

            /// <summary>
            /// Unlike the other commands, an invite arriving with no service replies InvalidRequest
            /// instead of being ignored.
            /// </summary>
            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void RequestInviteServerRpc(PlayerID target, uint sequence, RPCInfo info = default)
            {
                if (Current == null)
                {
                    RejectPartyCommandTargetRpc(info.sender, (byte)PartyRejectReason.InvalidRequest);
                    return;
                }

                Current.HandleInvite(info.sender, target, sequence);
            }

            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void RequestAcceptServerRpc(uint invitationId, uint sequence, RPCInfo info = default)
            {
                Current?.HandleAccept(info.sender, invitationId, sequence);
            }

            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void RequestDeclineServerRpc(uint invitationId, uint sequence, RPCInfo info = default)
            {
                Current?.HandleDecline(info.sender, invitationId, sequence);
            }

            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void RequestLeaveServerRpc(uint sequence, RPCInfo info = default)
            {
                Current?.HandleLeave(info.sender, sequence);
            }

            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void RequestKickServerRpc(PlayerID target, uint sequence, RPCInfo info = default)
            {
                Current?.HandleKick(info.sender, target, sequence);
            }

            [ServerRpc(Channel.ReliableOrdered, requireOwnership: false)]
            public static void RequestTransferLeaderServerRpc(PlayerID target, uint sequence, RPCInfo info = default)
            {
                Current?.HandleTransferLeader(info.sender, target, sequence);
            }

            /// <summary>
            /// Overwrites this client's single invitation slot, so only the newest invitation can
            /// be accepted from the UI.
            /// </summary>
            [TargetRpc(Channel.ReliableOrdered)]
            public static void ReceiveInvitationTargetRpc(PlayerID target, uint invitationId, PlayerID inviter)
            {
                ClientInvitationId = invitationId;
                ClientInviter = inviter;
                OnInvitationReceived?.Invoke(invitationId, inviter);
            }

            [TargetRpc(Channel.ReliableOrdered)]
            public static void ResolveAssistTargetRpc(PlayerID target, byte result, byte targetType,
                EnemyIdentity enemy, HeroIdentity hero)
            {
                ApplyAssistResult((PartyAssistResult)result, (PartyAssistTargetType)targetType, enemy, hero);
            }

            /// <summary>
            /// Clears the pending invitation and the vitals, then stores the new snapshot. The
            /// reliable vitals snapshot sent right after by SyncParty fills the cache again.
            /// </summary>
            [TargetRpc(Channel.ReliableOrdered)]
            public static void ApplyPartySnapshotTargetRpc(PlayerID target, uint partyId, uint version,
                PlayerID leader, PlayerID[] members)
            {
                ClearClientInvitation();
                ClearClientVitals();
                ClientSnapshot = new PartyClientSnapshot(partyId, version, leader, members);
                OnPartySnapshotChanged?.Invoke(ClientSnapshot);
            }

            [TargetRpc(Channel.ReliableOrdered)]
            public static void ApplyPartyVitalsSnapshotTargetRpc(PlayerID target, uint partyId, int count,
                PartyMemberVitalsNetworkState[] members)
            {
                ApplyClientPartyVitals(partyId, count, members);
            }

            /// <summary>
            /// Sent on an unsequenced-loss channel; a lost update is replaced by the next throttled
            /// send from Tick.
            /// </summary>
            [TargetRpc(Channel.UnreliableSequenced)]
            public static void UpdatePartyVitalsTargetRpc(PlayerID target, uint partyId, int count,
                PartyMemberVitalsNetworkState[] members)
            {
                ApplyClientPartyVitals(partyId, count, members);
            }

            /// <summary>
            /// Ignores vitals for any party other than the current snapshot. It clamps the count to
            /// eight and to the array length, replaces the cache entirely, and raises one event per
            /// member.
            /// </summary>
            static void ApplyClientPartyVitals(uint partyId, int count, PartyMemberVitalsNetworkState[] members)
            {
                if (partyId == 0 || partyId != ClientSnapshot.PartyId || members == null)
                    return;

                count = Mathf.Min(count, 8);
                count = Mathf.Min(count, members.Length);
                CLIENT_MEMBER_VITALS.Clear();
                for (int i = 0; i < count; i++)
                {
                    var state = members[i];
                    var vitals = new PartyMemberVitals(
                        state.CurrentHp,
                        state.MaximumHp,
                        state.CurrentMp,
                        state.MaximumMp);
                    CLIENT_MEMBER_VITALS[state.Player] = vitals;
                    OnPartyMemberVitalsChanged?.Invoke(state.Player);
                }
            }

            /// <summary>
            /// Clears the snapshot, vitals and assist memo but keeps any pending invitation, unlike
            /// ResetClientParty.
            /// </summary>
            [TargetRpc(Channel.ReliableOrdered)]
            public static void ClearPartyTargetRpc(PlayerID target)
            {
                ClientSnapshot = default;
                ClearClientVitals();
                Current?.ClearPublishedAssistTarget();
                OnPartySnapshotChanged?.Invoke(ClientSnapshot);
            }

            [TargetRpc(Channel.ReliableOrdered)]
            public static void RejectPartyCommandTargetRpc(PlayerID target, byte reason)
            {
                OnCommandRejected?.Invoke((PartyRejectReason)reason);
            }
        }
    }
}
