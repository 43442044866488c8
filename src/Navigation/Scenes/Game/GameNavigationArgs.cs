/*
 * Navigation arguments for entering the game scene, always bound to SceneType.Game and the
 * "GameScene" name, optionally carrying a load-game flag and a teleport type.
 */
using Assets.Scripts.Navigation.Scenes;
using Game.Locations;

namespace Navigation.Scenes.Game
{
    internal class GameNavigationArgs : NavigationArgs
    {
        private const string GameSceneName = "GameScene";
        
        private bool _isLoadGame = false;
        private TeleportType _teleportType = TeleportType.None;
        public TeleportType TeleportType => _teleportType;
        public bool IsLoadGame => _isLoadGame;
        
        /// <summary>
        /// The parameterless form leaves IsLoadGame false and TeleportType None.
        /// </summary>
        public GameNavigationArgs() : base(SceneType.Game, GameSceneName)
        {
           
        }
        public GameNavigationArgs(bool isLoadGame, TeleportType teleportType) : base(SceneType.Game, GameSceneName)
        {
            _isLoadGame = isLoadGame;
            _teleportType = teleportType;
        }
    }
}
