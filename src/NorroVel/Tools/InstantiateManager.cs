using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace NorroVel.Tools
{
    /// <summary>
    /// Creates objects through the engine and fills their [Inject] members from the container that
    /// built this manager. The static calls use the resolver of the last container that built one.
    /// </summary>
    public class InstantiateManager : IInitializable
    {
        private static IObjectResolver _resolver;

        public InstantiateManager(IObjectResolver resolver)
        {
            _resolver = resolver;
        }

        /// <summary>
        /// Nothing to do here: being an entry point only makes the container create the manager
        /// while it builds, so the static calls have a resolver before anything asks for it.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// The copy is made from the prefab switched off, so its Awake runs only once it is
        /// injected; it is then left active or not as isActive says.
        /// </summary>
        public static T InstantiateAndInject<T>(T prefab, Transform parent, bool isActive = true) where T : Component
        {
            GameObject prefabObject = prefab.gameObject;
            bool isPrefabActive = prefabObject.activeSelf;

            prefabObject.SetActive(false);
            T instance = Object.Instantiate(prefab, parent);
            prefabObject.SetActive(isPrefabActive);

            _resolver.InjectGameObject(instance.gameObject);
            instance.gameObject.SetActive(isActive);

            return instance;
        }

        public static void Inject(object obj)
        {
            _resolver.Inject(obj);
        }
    }
}
