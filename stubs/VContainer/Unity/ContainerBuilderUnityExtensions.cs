// Stands in for VContainer.Unity's builder extensions: RegisterEntryPoint, RegisterComponent, RegisterComponentInNewPrefab, RegisterComponentOnNewGameObject.
using System;
using UnityEngine;

namespace VContainer.Unity
{
    public static class ContainerBuilderUnityExtensions
    {
        /// <summary>
        /// Registers T as an entry point: the LifetimeScope creates it when built and runs its
        /// IInitializable, IStartable and ITickable parts; IDisposable runs when the scope goes.
        /// </summary>
        public static RegistrationBuilder RegisterEntryPoint<T>(this IContainerBuilder builder, Lifetime lifetime = Lifetime.Singleton)
        {
            var registration = builder.Register<T>(lifetime);
            registration.IsEntryPoint = true;
            return registration;
        }

        /// <summary>Registers a component that already exists; it is injected when the container is built.</summary>
        public static ComponentRegistrationBuilder RegisterComponent<T>(this IContainerBuilder builder, T component)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            var registration = new ComponentRegistrationBuilder(component.GetType(), Lifetime.Singleton)
            {
                DefaultServiceType = typeof(T),
                HasFixedInstance = true,
                FixedInstance = component,
                InjectFixedInstanceOnBuild = true,
                OwnsInstance = false
            };
            return ContainerBuilder.From(builder).Add(registration);
        }

        /// <summary>Registers a copy of <paramref name="prefab"/>, made and injected when first resolved.</summary>
        public static ComponentRegistrationBuilder RegisterComponentInNewPrefab<T>(this IContainerBuilder builder, T prefab, Lifetime lifetime)
            where T : Component
        {
            var registration = new ComponentRegistrationBuilder(typeof(T), lifetime);
            registration.Create = container =>
            {
                if (prefab == null)
                    throw new VContainerException(typeof(T), $"The prefab registered for {typeof(T).FullName} is missing (null).");
                var parent = registration.KeepAcrossScenes ? null : ComponentFactory.ScopeTransform(container);
                var clone = ComponentFactory.InstantiateInactive(prefab, parent, false);
                if (registration.KeepAcrossScenes) UnityEngine.Object.DontDestroyOnLoad(clone.gameObject);
                ComponentFactory.DestroyWithContainer(container, clone.gameObject);
                return clone;
            };
            registration.Complete = (container, instance) =>
            {
                var clone = (T)instance;
                ComponentFactory.InjectAndActivate(container, clone.gameObject, prefab != null && prefab.gameObject.activeSelf);
            };
            return ContainerBuilder.From(builder).Add(registration);
        }

        /// <summary>Registers a T on a new GameObject (named <paramref name="newGameObjectName"/>, else after T), made when first resolved.</summary>
        public static ComponentRegistrationBuilder RegisterComponentOnNewGameObject<T>(this IContainerBuilder builder, Lifetime lifetime,
            string newGameObjectName = null)
            where T : Component
        {
            var registration = new ComponentRegistrationBuilder(typeof(T), lifetime);
            registration.Create = container =>
            {
                var go = new GameObject(string.IsNullOrEmpty(newGameObjectName) ? typeof(T).Name : newGameObjectName);
                // Made inactive, so Awake runs after injection.
                go.SetActive(false);
                if (registration.KeepAcrossScenes)
                    UnityEngine.Object.DontDestroyOnLoad(go);
                else
                {
                    var parent = ComponentFactory.ScopeTransform(container);
                    if (parent != null) go.transform.SetParent(parent, false);
                }
                ComponentFactory.DestroyWithContainer(container, go);
                return go.AddComponent<T>();
            };
            registration.Complete = (container, instance) =>
            {
                ComponentFactory.InjectAndActivate(container, ((T)instance).gameObject, true);
            };
            return ContainerBuilder.From(builder).Add(registration);
        }
    }
}
