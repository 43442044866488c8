/*
 * A read-only copy of a party's id, version, leader and members; a null member array becomes an
 * empty one, so Members is never null.
 */
using PurrNet;
using System;

namespace Server.Party
{
    public readonly struct PartyClientSnapshot
    {
        public readonly uint PartyId;
        public readonly uint Version;
        public readonly PlayerID Leader;
        public readonly PlayerID[] Members;

        public PartyClientSnapshot(uint partyId, uint version, PlayerID leader, PlayerID[] members)
        {
            PartyId = partyId;
            Version = version;
            Leader = leader;
            Members = members ?? Array.Empty<PlayerID>();
        }
    }
}
