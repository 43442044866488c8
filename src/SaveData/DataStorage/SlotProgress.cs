using System;
using System.Collections.Generic;
using Game.Slot;
using Game.Slot.Enum;

namespace SaveData.DataStorage
{
    /// <summary>
    /// Saved equipment: one slot for every equipment type after Null, so a slot's index is its
    /// type minus one.
    /// </summary>
    [Serializable]
    public class SlotProgress : IDataProgress
    {
        public List<SlotEquipment> slotEquipment = new List<SlotEquipment>();

        public void InitializeDefault()
        {
            slotEquipment = new List<SlotEquipment>();
            foreach (EquipmentType type in System.Enum.GetValues(typeof(EquipmentType)))
            {
                if (type != EquipmentType.Null)
                    slotEquipment.Add(new SlotEquipment { equipmentType = type, item_id = 0 });
            }
        }
    }
}
