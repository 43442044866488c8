/*
 * Scene kinds used for navigation, with Undefined as the default zero value.
 */
namespace Assets.Scripts.Navigation.Scenes
{
    public enum SceneType
    {
        Undefined,
        Splash,
        Lobby,
        Menu,
        Game
    }
}
