// Stands in for VContainer.Unity's resolver extensions: Instantiate a prefab and inject its hierarchy, InjectGameObject.
using UnityEngine;

namespace VContainer.Unity
{
    public static class ObjectResolverUnityExtensions
    {
        /// <summary>
        /// Copies <paramref name="prefab"/> and injects every MonoBehaviour in the copy. With no parent
        /// given, a LifetimeScope's container puts the copy under the scope, so it lives as long as it.
        /// </summary>
        public static T Instantiate<T>(this IObjectResolver resolver, T prefab) where T : Component
            => InstantiateCore(resolver, prefab, DefaultParent(resolver), false);

        public static T Instantiate<T>(this IObjectResolver resolver, T prefab, Transform parent, bool worldPositionStays = false)
            where T : Component
            => InstantiateCore(resolver, prefab, parent, worldPositionStays);

        public static GameObject Instantiate(this IObjectResolver resolver, GameObject prefab)
            => InstantiateCore(resolver, prefab, DefaultParent(resolver), false);

        public static GameObject Instantiate(this IObjectResolver resolver, GameObject prefab, Transform parent,
            bool worldPositionStays = false)
            => InstantiateCore(resolver, prefab, parent, worldPositionStays);

        /// <summary>Fills the [Inject] members of every MonoBehaviour on <paramref name="gameObject"/> and its children.</summary>
        public static void InjectGameObject(this IObjectResolver resolver, GameObject gameObject)
            => ComponentFactory.InjectHierarchy(resolver, gameObject);

        private static Transform DefaultParent(IObjectResolver resolver)
            => resolver is Container container ? ComponentFactory.ScopeTransform(container) : null;

        private static T InstantiateCore<T>(IObjectResolver resolver, T prefab, Transform parent, bool worldPositionStays)
            where T : Object
        {
            if (resolver == null) throw new System.ArgumentNullException(nameof(resolver));
            if (prefab == null)
                throw new VContainerException(typeof(T), $"Instantiate: the {typeof(T).Name} prefab is missing (null).");
            var active = ComponentFactory.GameObjectOf(prefab)?.activeSelf ?? false;
            var clone = ComponentFactory.InstantiateInactive(prefab, parent, worldPositionStays);
            ComponentFactory.InjectAndActivate(resolver, ComponentFactory.GameObjectOf(clone), active);
            return clone;
        }
    }
}
