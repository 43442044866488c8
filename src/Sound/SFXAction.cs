/*
 * Sound effects for general player actions such as item pickup and level-up.
 */
namespace Sound
{
    public enum SFXAction
    {
        PickUpItem,
        DropItem,
        EquipItem,
        UnEquipItem,
        DeathPlayer,
        NextDialog,
        LevelUp
        
    }
}
