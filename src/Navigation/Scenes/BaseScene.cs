using Assets.Scripts.Class;
using Assets.Scripts.Navigation.Scenes;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace Navigation.Scenes
{
    /// <summary>
    /// Base for every navigable scene, exposing its root canvas and raycaster and its scene type to
    /// the navigation service.
    /// </summary>
    public abstract class BaseScene : ContainerTouch
    {
        [SerializeField] private Canvas rootCanvas;
        [SerializeField] private GraphicRaycaster rootRaycaster;
        
        [Inject] public NavigationService NavigationService { get; set; }

        public Canvas RootCanvas => rootCanvas;
        public GraphicRaycaster RootRaycaster => rootRaycaster;

        public abstract SceneType SceneType { get; }

        protected abstract void BackButtonActions();
        public abstract void OnNavigatedFrom();

        protected override void Start()
        {
            // Registers this scene with the navigation service once injection has filled the
            // property; a subclass that overrides Start must call this base method or the scene is
            // never set as current. Its back action is Escape's until OnNavigatedFrom removes it.
            if (BackButtonManager.Instance != null)
                BackButtonManager.Instance.BackButtonAction += BackButtonActions;
            NavigationService.SetCurrentScene(this);
        }

        public virtual void OnNavigatedTo(NavigationArgs args) { }
    }
}
