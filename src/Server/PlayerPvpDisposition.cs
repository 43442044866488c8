/*
 * Byte-sized PvP standing of a player: Peaceful, Flagged or Chaotic.
 */
using Server.Persistence;
using UnityEngine;

namespace Server
{
    public enum PlayerPvpDisposition : byte
    {
        Peaceful,
        Flagged,
        Chaotic
    }
}
