/*
 * Item-drop sound IDs grouped by item kind, with numbered variants per kind.
 */
namespace Sound
{
    public enum SFXDropItem
    {
        DropWeapon1,
        DropWeapon2,
        DropMoney1,
        DropMoney2,
        DropItem1,
        DropItem2,
        DropBottle,
        DropArmor1,
        DropArmor2,
        DropAccessories1,
        DropAccessories2,
        DropAccessories3
    }
}
