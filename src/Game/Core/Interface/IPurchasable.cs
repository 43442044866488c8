/*
 * Read-only view of a buyable item: its id, price, display name and equipment slot type.
 */
using Game.Slot.Enum;

namespace Game.Core.Interface
{
    public interface IPurchasable
    {
        int ItemId { get; }
        int Price { get; }
        string ItemName { get; }
        EquipmentType EquipmentType { get; }
    }
}
