/*
 * Game-log message categories as bit flags, so several can be combined with | and tested with &;
 * for example, Damage | Skill is 2 + 32 = 34.
 */
using System;

namespace UI.Message
{
    [Flags]
    public enum GLogMessageType
    {
        None = 0,
        System = 1 << 0,      // 1
        Damage = 1 << 1,      // 2
        Pickup = 1 << 2,      // 4
        Purchase = 1 << 3,    // 8
        Buff = 1 << 4,        // 16
        Skill = 1 << 5,       // 32
        Quest = 1 << 6,       // 64
        Reward = 1 << 7,      // 128
        Death = 1 << 8,       // 256
        Drop = 1 << 9,        // 512
        Craft = 1 << 10,      // 1024
        Teleport = 1 << 11,   // 2048
        Warehouse = 1 << 12,  // 4096
        PvP = 1 << 13,        // 8192
        Validation = 1 << 14, // 16384
        Chat = 1 << 15,       // 32768
        Party = 1 << 16,      // 65536
        /// <summary>
        /// All is -1, with every bit set, so All &amp; x equals x for any flag.
        /// </summary>
        All = -1,
    }
}
