/*
 * Serializable roster entry for one hero: identity, class, selection and pending-delete flags,
 * plus the saved status and equipment progress it owns.
 */
using System;
using Game.Slot.Enum;

namespace SaveData.DataStorage
{
    /// <summary>
    /// One hero of the account's roster.
    /// </summary>
    [Serializable]
    public class Hero
    {
        public int id;
        public string name;
        public string accessToken;
        public ClassType classType;
        public bool isCurrent;
        public bool isDeletePending;
        public PlayerStatusProgress status;
        public SlotProgress equipment;
    }
}
