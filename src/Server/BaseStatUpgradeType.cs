/*
 * Byte-sized list of base stats that can be upgraded.
 */
using UnityEngine;

namespace Server
{
    public enum BaseStatUpgradeType : byte
    {
        Attack,
        Defense,
        Evasion,
        Accuracy,
    }
}
