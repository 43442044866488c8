// Stand-in for UnityEngine.SceneManagement.Scene and LoadSceneMode: a handle on one loaded (or
// once loaded) scene; name, build index and root objects are read from SceneManager's records.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene : System.IEquatable<Scene>
    {
        internal readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal SceneManager.SceneRecord Record => SceneManager.FindRecord(m_Handle);

        public int handle => m_Handle;

        // The scene's name; null for a scene that never existed (the default Scene).
        public string name => Record?.Name;

        // The index of the registered scene, or -1 (the start scene, DontDestroyOnLoad).
        public int buildIndex => Record?.BuildIndex ?? -1;

        public bool isLoaded => Record != null && Record.State == SceneManager.SceneState.Loaded;

        // True from the start of the scene's load until it is unloaded.
        public bool IsValid()
        {
            var r = Record;
            return r != null && r.State != SceneManager.SceneState.Unloaded;
        }

        // The objects at the top of this scene's hierarchy, in creation order.
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (!IsValid()) return;
            foreach (var go in SceneManager.RootObjectsOf(m_Handle))
                rootGameObjects.Add(go);
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "(invalid scene)";
    }
}
