/*
 * UI sound clip kinds for item pickup, equip and unequip.
 */
namespace Sound
{
    public enum UIAudioClipTypes
    {
        PickupItem,
        EquipItem,
        UnEqupItem
    }
}
