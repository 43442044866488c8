using System;
using Game.Bag;
using Game.Core.Interface;
using Game.Slot.Enum;

namespace UI.Popups
{
    /// <summary>
    /// Describes a bag item offered for purchase by its id, amount, equipment type, name and price.
    /// The id, amount and equipment type come from a Bag, and the name and price come from the
    /// game's ItemsData.
    /// </summary>
    public class SaleItem : IPurchasable, ICloneable
    {
        public int ItemId { get; private set; }
        public int Price { get; private set; }
        public string ItemName { get; private set; }
        public EquipmentType EquipmentType { get; private set; }
        public int ItemAmount { get; set; }

        /// <summary>
        /// Throws ArgumentException when ItemsData has no item for the bag's id, so a constructed
        /// SaleItem always has a name and a price.
        /// </summary>
        public SaleItem(Bag bag, long unitPrice = 0)
        {
            ItemId = bag.item_id;
            ItemAmount = BagInventoryHelper.ClampToInt(bag.item_amount);
            EquipmentType = bag.equipmentType;

            var item = Game.GameManager.I.ItemsData.Get_Item(bag.item_id);
            if (item == null)
            {
                throw new ArgumentException($"Item with ID {bag.item_id} not found in ItemsData.");
            }

            // A positive unitPrice overrides the catalogue price, capped at int.MaxValue:
            // 3000000000 gives 2147483647, 50 gives 50, and 0 or less falls back to item.price.
            Price = unitPrice > int.MaxValue ? int.MaxValue : unitPrice > 0 ? (int)unitPrice : item.price;
            ItemName = item.ItemName;
        }

        /// <summary>
        /// The copy is rebuilt through the constructor from a new Bag holding only the id and
        /// amount, so ItemsData is consulted again and can throw.
        /// </summary>
        public object Clone()
        {
            var clone = new Bag { item_id = ItemId, item_amount = ItemAmount }; 
            return new SaleItem(clone);
        }
    }
}
