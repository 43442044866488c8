/*
 * Navigation arguments for the lobby. The parameterless form targets SceneType.Lobby with scene
 * "LobbyScene"; the other form passes both values straight through.
 */
using global::Navigation.Scenes;
using Assets.Scripts.Navigation.Scenes;

namespace Assets.Script.Navigation.Scenes.Lobby
{
    public class LobbyNavigationAgrs : NavigationArgs
    {
        private const string SplashSceneName = "LobbyScene";

        public LobbyNavigationAgrs() : base(SceneType.Lobby, SplashSceneName) { }
        public LobbyNavigationAgrs(SceneType sceneType, string sceneName) : base(sceneType, sceneName) { }
    }
}
