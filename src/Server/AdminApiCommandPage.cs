/*
 * Defines the value a handled admin command returns and the two serializable shapes exchanged for
 * an admin API command. The request has a field for every argument a command might take, and the
 * response carries an accepted flag and a message. AdminCommandResult can only be built through
 * Success or Rejected, so Accepted always matches whether the message is a success text or a
 * rejection reason.
 */
using System;
using System.Collections.Generic;
using Game.Locations;
using Game.Slot.Enum;
using UnityEngine;

namespace Server
{
    public readonly struct AdminCommandResult
    {
        private AdminCommandResult(bool accepted, string message)
        {
            Accepted = accepted;
            // A null message becomes an empty string, so readers of Message need no null check.
            Message = message ?? string.Empty;
        }

        public bool Accepted { get; }
        public string Message { get; }

        public static AdminCommandResult Success(string message)
        {
            return new AdminCommandResult(true, message);
        }

        public static AdminCommandResult Rejected(string reason)
        {
            return new AdminCommandResult(false, reason);
        }
    }

    /// <summary>
    /// Public fields with [Serializable] are what Unity's serializer reads and writes, which is why
    /// these classes use fields rather than properties.
    /// </summary>
    [Serializable]
    public sealed class AdminApiCommandRequest
    {
        public string command;
        public int heroId;
        public long accountId;
        public long amount;
        public long delta;
        public int level;
        public bool isDead;
        public float x;
        public float y;
        public float z;
        public LocationsType location;
        public int containerType;
        public int slotIndex;
        public int itemId;
        public EquipmentType equipmentType;
        public BottleType bottleType;
        public int skillId;
        public int questId;
        public List<int> validItemIds;
    }

    [Serializable]
    public sealed class AdminApiCommandResponse
    {
        public bool accepted;
        public string message;
    }
}
