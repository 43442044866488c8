/*
 * Serializable pairing of an equipment slot type and item id, defaulting to Null and 0.
 */
using Game.Slot;
using PurrNet;
using System;
using UnityEngine;

namespace Game.Slot
{
    [Serializable]
    public class SlotEquipment
    {
        public Game.Slot.Enum.EquipmentType equipmentType = Game.Slot.Enum.EquipmentType.Null;
        public int item_id = 0;
    }
}
