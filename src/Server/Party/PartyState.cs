/*
 * Holds party membership on the server: a PartyState carries an id, a leader, a version counter
 * and an ordered member list, and PartySessionRegistry owns every mutation. The registry keeps two
 * maps in step: party id to party, and player to party id. Each player is therefore in at most one
 * party. Every successful change to members or leader increments the party's Version. A party
 * needs at least two members: removal down to one member disbands it, and creation requires two
 * distinct players.
 */
using System.Collections.Generic;
using PurrNet;

namespace Server.Party
{
    /// <summary>
    /// Immutable snapshot of one member and the time value passed in when they joined.
    /// </summary>
    public readonly struct PartyMemberState
    {
        public readonly PlayerID Player;
        public readonly float JoinedAt;

        public PartyMemberState(PlayerID player, float joinedAt)
        {
            Player = player;
            JoinedAt = joinedAt;
        }
    }

    public sealed class PartyState
    {
        private readonly List<PartyMemberState> _members = new(8);

        /// <summary>
        /// The constructor adds the leader as the first member and starts Version at 1. It is
        /// internal, so parties are created through the registry.
        /// </summary>
        internal PartyState(uint id, PlayerID leader, float joinedAt)
        {
            Id = id;
            Leader = leader;
            Version = 1;
            _members.Add(new PartyMemberState(leader, joinedAt));
        }

        public uint Id { get; }

        public PlayerID Leader { get; internal set; }

        public uint Version { get; internal set; }

        public IReadOnlyList<PartyMemberState> Members => _members;

        /// <summary>
        /// Exposes the backing list to the registry for mutation, while outside code sees only the
        /// read-only Members view.
        /// </summary>
        internal List<PartyMemberState> MutableMembers => _members;
    }

    public sealed class PartySessionRegistry
    {
        /// <summary>
        /// Upper bound on members per party, enforced in TryAdd.
        /// </summary>
        public const int MAX_MEMBERS = 8;

        private readonly Dictionary<uint, PartyState> _parties = new();
        /// <summary>
        /// Reverse index used to reject players already in a party, and to find a player's party
        /// without scanning.
        /// </summary>
        private readonly Dictionary<PlayerID, uint> _partyByPlayer = new();
        private uint _nextPartyId = 1;

        public int PartyCount => _parties.Count;

        /// <summary>
        /// Fails if the two players are the same or either is already in a party. The new party
        /// starts with the leader then firstMember, so its Version ends at 2.
        /// </summary>
        public bool TryCreate(PlayerID leader, PlayerID firstMember, float now, out PartyState party)
        {
            party = null;
            if (leader == firstMember || _partyByPlayer.ContainsKey(leader) || _partyByPlayer.ContainsKey(firstMember))
                return false;

            uint id = AllocatePartyId();
            party = new PartyState(id, leader, now);
            party.MutableMembers.Add(new PartyMemberState(firstMember, now));
            party.Version++;

            _parties.Add(id, party);
            _partyByPlayer.Add(leader, id);
            _partyByPlayer.Add(firstMember, id);
            return true;
        }

        public bool TryAdd(uint partyId, PlayerID player, float now, out PartyState party)
        {
            // Fails for an unknown party, a player already in any party, or a full party; with 8
            // members already present, a ninth is rejected.
            if (!_parties.TryGetValue(partyId, out party) || _partyByPlayer.ContainsKey(player) || party.MutableMembers.Count >= MAX_MEMBERS)
                return false;

            party.MutableMembers.Add(new PartyMemberState(player, now));
            party.Version++;
            _partyByPlayer.Add(player, partyId);
            return true;
        }

        public bool TryRemove(PlayerID player, out PartyState remainingParty, out bool disbanded)
        {
            remainingParty = null;
            disbanded = false;

            // The player's mapping is removed first. If the party id no longer resolves, the
            // method still returns false, with that mapping already gone.
            if (!_partyByPlayer.Remove(player, out uint partyId) || !_parties.TryGetValue(partyId, out PartyState party))
                return false;

            List<PartyMemberState> members = party.MutableMembers;
            for (int i = members.Count - 1; i >= 0; i--)
            {
                if (members[i].Player != player)
                    continue;

                members.RemoveAt(i);
                break;
            }

            // With one member left, that member is unmapped too and the party is deleted. The
            // disbanded party is still returned, so callers can notify the last member.
            if (members.Count < 2)
            {
                for (int i = 0; i < members.Count; i++)
                {
                    _partyByPlayer.Remove(members[i].Player);
                }

                _parties.Remove(partyId);
                remainingParty = party;
                disbanded = true;
                return true;
            }

            // If the leader left, leadership passes to the earliest remaining member in list
            // order.
            if (party.Leader == player)
                party.Leader = members[0].Player;

            party.Version++;
            remainingParty = party;
            return true;
        }

        /// <summary>
        /// Only the current leader of the party can transfer, and only to a player already in that
        /// party; transferring to oneself passes these checks and still bumps Version.
        /// </summary>
        public bool TryTransferLeader(PlayerID currentLeader, PlayerID newLeader, out PartyState party)
        {
            party = null;
            if (!TryGetByPlayer(currentLeader, out PartyState targetParty) || targetParty.Leader != currentLeader || !Contains(targetParty, newLeader))
                return false;

            targetParty.Leader = newLeader;
            targetParty.Version++;
            party = targetParty;
            return true;
        }

        public bool TryGetByPlayer(PlayerID player, out PartyState party)
        {
            party = null;
            return _partyByPlayer.TryGetValue(player, out uint partyId) && _parties.TryGetValue(partyId, out party);
        }

        /// <summary>
        /// Always clears the list first, so on failure it is left empty. Returns whether anything
        /// was added: a two-member party with includePlayer false yields one recipient and true.
        /// </summary>
        public bool TryCollectMembers(PlayerID player, List<PlayerID> recipients, bool includePlayer = true)
        {
            recipients.Clear();
            if (!TryGetByPlayer(player, out PartyState party) || party.Members.Count > MAX_MEMBERS)
                return false;

            for (int i = 0; i < party.Members.Count; i++)
            {
                PlayerID memberPlayer = party.Members[i].Player;
                if (includePlayer || memberPlayer != player)
                    recipients.Add(memberPlayer);
            }

            return recipients.Count > 0;
        }

        public bool TryGet(uint partyId, out PartyState party)
        {
            return _parties.TryGetValue(partyId, out party);
        }

        /// <summary>
        /// Returns partyId 0 on failure; 0 is never allocated as a party id.
        /// </summary>
        public bool TryGetMembership(PlayerID player, out uint partyId, out float joinedAt)
        {
            partyId = 0;
            joinedAt = 0f;
            if (!TryGetByPlayer(player, out PartyState party))
                return false;

            for (int i = 0; i < party.Members.Count; i++)
            {
                PartyMemberState member = party.Members[i];
                if (member.Player != player)
                    continue;

                partyId = party.Id;
                joinedAt = member.JoinedAt;
                return true;
            }

            return false;
        }

        public static bool Contains(PartyState party, PlayerID player)
        {
            if (party == null)
                return false;

            for (int i = 0; i < party.Members.Count; i++)
            {
                if (party.Members[i].Player == player)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Skips 0 and any id still in use. For example, with _nextPartyId 3 and party 3 live, it
        /// returns 4 and leaves 5 as the next candidate. In C#'s default unchecked context the
        /// counter wraps from uint.MaxValue to 0, which is then skipped.
        /// </summary>
        private uint AllocatePartyId()
        {
            while (_nextPartyId == 0 || _parties.ContainsKey(_nextPartyId))
                _nextPartyId++;

            return _nextPartyId++;
        }
    }
}
