/*
 * Background sound locations, one per Talking Island area; values follow declaration order from
 * zero, so inserting a member shifts the later ones.
 */
namespace Sound
{
    public enum SFXBackSoundLocation
    {
        TalkingIsland_Village,
        TalkingIsland_SandVillage,
        TalkingIsland_SeaPort,
        TalkingIsland_RoadToSaePort,
        TalkingIsland_HouseOfForester,
        TalkingIsland_LakesOfForester,
        TalkingIsland_ForgottenGarden,
        TalkingIsland_FieldOfFear,
        TalkingIsland_Water,
        TalkingIsland_Volcano,
        TalkingIsland_Canyon,
        TalkingIsland_Ocean
    }
}
