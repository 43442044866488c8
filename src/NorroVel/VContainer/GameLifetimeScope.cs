/*
 * Root VContainer scope that survives scene loads and registers app-wide singletons: Screen and
 * InstantiateManager as plain classes, WindowsManager from a Resources prefab, and
 * ApplicationPauseExecute on its own GameObject.
 */
using NorroVel.Screen;
using NorroVel.Tools;
using NorroVel.Windows;
using UnityEngine;
using UnityEngine.AddressableAssets;
using VContainer;
using VContainer.Unity;

namespace NorroVel.VContainer
{
    public class GameLifetimeScope : LifetimeScope
    {
        protected override void Awake()
        {
            // Marked persistent before base.Awake, so the scope and its container outlive scene
            // changes.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            base.Awake();
        }

        protected override void Configure(IContainerBuilder builder)
        {
            // Screen.Screen resolves to the class in the NorroVel.Screen namespace, which can be
            // resolved both by its interfaces and by its own type.
            builder.Register<Screen.Screen>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<InstantiateManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            // Loads the prefab named WindowsManager from a Resources folder and instantiates it
            // once for the container.
            builder.RegisterComponentInNewPrefab(Resources.Load<WindowsManager>("WindowsManager"), Lifetime.Singleton).DontDestroyOnLoad();
            
            builder.RegisterComponentOnNewGameObject<ApplicationPauseExecute>(Lifetime.Singleton, nameof(ApplicationPauseExecute)).DontDestroyOnLoad();
            
            base.Configure(builder);
        }
    }
}
