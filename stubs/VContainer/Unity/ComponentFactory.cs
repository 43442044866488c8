// Stands in for VContainer.Unity's component providers: makes GameObjects for component registrations and injects them.
using System.Collections.Generic;
using UnityEngine;

namespace VContainer.Unity
{
    /// <summary>
    /// Copies prefabs and makes new GameObjects for the container. Where it can, the copy is made
    /// inactive, injected, then activated, so Awake/OnEnable already see their [Inject] members.
    /// Objects a LifetimeScope's container makes go under the scope's transform (and so live and
    /// die with it), unless they are kept across scenes, which puts them at the root.
    /// </summary>
    internal static class ComponentFactory
    {
        /// <summary>The transform of the nearest live LifetimeScope owning <paramref name="container"/> or a parent of it.</summary>
        public static Transform ScopeTransform(Container container)
        {
            for (var c = container; c != null; c = c.ParentContainer)
            {
                if (c.Owner is LifetimeScope scope && scope != null)
                    return scope.transform;
            }
            return null;
        }

        /// <summary>Copies <paramref name="prefab"/>; the copy stays inactive if the prefab is an asset or inactive object.</summary>
        public static T InstantiateInactive<T>(T prefab, Transform parent, bool worldPositionStays) where T : Object
        {
            var go = GameObjectOf(prefab);
            // A live active object is copied as is (its Awake runs at once, as in Unity); an asset or
            // an object under an inactive parent can be switched off briefly without any message.
            bool toggle = go != null && go.activeSelf && !go.activeInHierarchy;
            if (toggle) go.SetActive(false);
            try
            {
                return parent != null
                    ? Object.Instantiate(prefab, parent, worldPositionStays)
                    : Object.Instantiate(prefab);
            }
            finally
            {
                if (toggle) go.SetActive(true);
            }
        }

        /// <summary>Injects every MonoBehaviour of the copy, then gives it the prefab's active state.</summary>
        public static void InjectAndActivate(IObjectResolver resolver, GameObject clone, bool active)
        {
            InjectHierarchy(resolver, clone);
            if (active && clone != null) clone.SetActive(true);
        }

        /// <summary>Fills the [Inject] members of every MonoBehaviour under <paramref name="root"/>, inactive ones too.</summary>
        public static void InjectHierarchy(IObjectResolver resolver, GameObject root)
        {
            if (root == null) return;
            var behaviours = new List<MonoBehaviour>();
            root.GetComponentsInChildren(true, behaviours);
            foreach (var behaviour in behaviours)
            {
                if (behaviour != null) resolver.Inject(behaviour);
            }
        }

        public static GameObject GameObjectOf(Object obj)
        {
            switch (obj)
            {
                case GameObject go: return go;
                case Component c: return c.gameObject;
                default: return null;
            }
        }

        /// <summary>Destroys <paramref name="go"/> when <paramref name="container"/> is disposed.</summary>
        public static void DestroyWithContainer(Container container, GameObject go)
        {
            container.AddDisposeAction(() =>
            {
                if (go != null) Object.Destroy(go);
            });
        }
    }
}
