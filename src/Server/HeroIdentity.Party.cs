using System;
using Server.Party;

namespace Server
{
    public partial class HeroIdentity
    {
        /// <summary>
        /// Id of the party this hero's player belongs to, 0 for none. The server reads its party
        /// registry; a client reads its latest party snapshot, which only knows its own party.
        /// </summary>
        public uint PartyId
        {
            get
            {
                if (!owner.HasValue)
                    return 0u;

                if (isServer && PartyService.Current != null)
                    return PartyService.Current.TryGetMembership(owner.Value, out uint partyId, out _) ? partyId : 0u;

                PartyClientSnapshot snapshot = PartyService.ClientSnapshot;
                return snapshot.PartyId != 0u && Array.IndexOf(snapshot.Members, owner.Value) >= 0
                    ? snapshot.PartyId
                    : 0u;
            }
        }
    }
}
