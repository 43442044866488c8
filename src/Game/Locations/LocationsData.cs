/*
 * Location and teleport-point enums. Both set None = -1, so TalkingIsland and TalkingIslandVillage
 * get the value 0, and default(T) names a real place rather than None.
 */
namespace Game.Locations
{
    public enum LocationsType
    {
        None = -1,
        TalkingIsland,
        GludinIsland,
        GludinDandeon
    }

    public enum TeleportType
    {
        None = -1,
        TalkingIslandVillage,
        TalkingIslandSeaPort,
        TalkingIslandVolcano,
        GludinIslandSeaPort,
        GludinSouthernEntranceWastelands,
        GludinDandeon,
        GludinDandeonLocation
    }
}
