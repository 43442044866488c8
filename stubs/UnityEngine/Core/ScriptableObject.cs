// Stand-in for UnityEngine's ScriptableObject: a data asset object outside any GameObject.
// CreateInstance runs its Awake and OnEnable; Destroy runs OnDisable and OnDestroy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = CreateUnawakened(type);
            if (so != null) so.AwakeAndEnable();
            return so;
        }

        // The instance without its messages, for loaders that fill fields first.
        internal static ScriptableObject CreateUnawakened(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"Cannot create a ScriptableObject of type {type}.");
                return null;
            }
            var so = (ScriptableObject)GameObject.CreateComponentInstance(type);
            so.name = string.Empty;
            return so;
        }

        internal void AwakeAndEnable()
        {
            var set = MessageCache.Get(GetType());
            MessageCache.Call(set.Awake, this);
            MessageCache.Call(set.OnEnable, this);
        }
    }
}
