using System;
using Assets.Script.Navigation.Scenes.Lobby;
using Assets.Scripts.Navigation.Scenes;
using Client.VContainer;
using VContainer;

namespace Navigation
{
    /// <summary>
    /// Escape sends the Game, Menu and Splash scenes to the lobby and does nothing in the lobby.
    /// </summary>
    public class BackButtonManager : MonoHelper
    {
        [VContainer.Inject] public NavigationService NavigationService { get; set; }
        
        public static BackButtonManager Instance { get; private set; }
        
        public Action BackButtonAction;
        
        private void Awake()
        {
            base.Awake();
            
            Instance = this;
        }

        /// <summary>
        /// BackButtonAction runs on every frame Escape is not pressed, not in response to Escape.
        /// </summary>
        private void Update()
        {
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
            {
                switch (NavigationService.CurrentSceneType)
                {
                    case SceneType.Undefined:
                    case SceneType.Lobby:
                        break;
                    
                    case SceneType.Splash:
                    case SceneType.Menu:
                    case SceneType.Game:
                        NavigationService.Navigate(new LobbyNavigationAgrs());
                        break;
                    
                    default:
                        // A new SceneType value must be added here or Escape will throw.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                BackButtonAction?.Invoke();
            }
        }
    }
}
