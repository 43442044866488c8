/*
 * Plain struct pairing a player id with current and maximum HP and MP.
 */
using PurrNet;

namespace Server.Party
{
    public struct PartyMemberVitalsNetworkState
    {
        public PlayerID Player;
        public int CurrentHp;
        public int MaximumHp;
        public int CurrentMp;
        public int MaximumMp;
    }
}
