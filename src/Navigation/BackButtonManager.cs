using System;
using Client.VContainer;
using VContainer;

namespace Navigation
{
    /// <summary>
    /// Escape runs the back action the current scene subscribed: the Game and Menu scenes go back
    /// to the lobby and the lobby quits.
    /// </summary>
    public class BackButtonManager : MonoHelper
    {
        public static BackButtonManager Instance { get; private set; }
        
        public Action BackButtonAction;
        
        private void Awake()
        {
            base.Awake();
            
            Instance = this;
        }

        private void Update()
        {
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
                BackButtonAction?.Invoke();
        }
    }
}
