// Stand-in for PurrNet's UnityProxy: the Instantiate / Destroy / DontDestroyOnLoad calls PurrNet
// routes scripts through, forwarded to the engine's.
using UnityEngine;

namespace PurrNet
{
    public static class UnityProxy
    {
        public static T Instantiate<T>(T original) where T : Object => Object.Instantiate(original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Object.Instantiate(original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Object.Instantiate(original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Object.Instantiate(original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Object.Instantiate(original, position, rotation, parent);

        /// <summary>The engine's Instantiate, bypassing the network (the same here).</summary>
        public static T InstantiateDirectly<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Object.Instantiate(original, position, rotation, parent);

        public static void Destroy(Object obj) => Object.Destroy(obj);

        public static void Destroy(Object obj, float t) => Object.Destroy(obj, t);

        /// <summary>The engine's Destroy, bypassing the network (the same here).</summary>
        public static void DestroyDirectly(Object obj) => Object.Destroy(obj);

        public static void DontDestroyOnLoad(Object target) => Object.DontDestroyOnLoad(target);
    }
}
