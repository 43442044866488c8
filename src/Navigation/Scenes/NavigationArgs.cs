/*
 * Holds a navigation request's target scene type, scene name and async-load flag, all fixed at
 * construction. PurrEquals treats two requests as equal when all three values match.
 */
using Assets.Scripts.Navigation.Scenes;
using PurrNet.Packing;

namespace Navigation.Scenes
{
    public abstract class NavigationArgs : IPurrEquatable<NavigationArgs>
    {
        public SceneType SceneType { get; }
        public string SceneName { get; }
        public bool AsyncLoad { get; }

        protected NavigationArgs(SceneType sceneType, string sceneName, bool asyncLoad = false)
        {
            SceneType = sceneType;
            SceneName = sceneName;
            AsyncLoad = asyncLoad;
        }

        public bool PurrEquals(NavigationArgs other)
        {
            return PurrEquality<SceneType>.Equals(other.SceneType, SceneType) &&
                   other.SceneName == SceneName &&
                   other.AsyncLoad == AsyncLoad;
        }
    }
}
