/*
 * Navigation arguments for the menu. The parameterless form targets SceneType.Menu with scene
 * "CreateScene"; the other form passes both values straight through.
 */
using global::Navigation.Scenes;
using Assets.Scripts.Navigation.Scenes;

namespace Assets.Script.Navigation.Scenes.Menu
{
    public class MenuNavigationArgs : NavigationArgs
    {
        private const string MenuSceneName = "CreateScene";

        public MenuNavigationArgs() : base(SceneType.Menu, MenuSceneName) { }
        public MenuNavigationArgs(SceneType sceneType, string sceneName) : base(sceneType, sceneName) { }
    }
}
