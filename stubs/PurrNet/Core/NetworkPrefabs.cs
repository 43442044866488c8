// Stand-in for PurrNet's NetworkPrefabs asset: the table of prefabs that can be spawned over the
// network, each with a stable guid; the manager uses it to name the prefab of a spawned object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PurrNet
{
    public class NetworkPrefabs : ScriptableObject
    {
        [Serializable]
        public class UserPrefabData
        {
            public GameObject prefab;
            public string guid;
        }

        public bool autoGenerate;
        public List<NetworkPrefabs> linkedNetworkPrefabs = new List<NetworkPrefabs>();
        public List<UserPrefabData> prefabs = new List<UserPrefabData>();

        /// <summary>The index of <paramref name="prefab"/> in this table (then the linked ones), or -1.</summary>
        internal int IndexOf(GameObject prefab)
        {
            if (prefab == null)
                return -1;
            for (int i = 0; i < prefabs.Count; i++)
                if (prefabs[i] != null && prefabs[i].prefab == prefab)
                    return i;
            int offset = prefabs.Count;
            foreach (var linked in linkedNetworkPrefabs)
            {
                if (linked == null || linked == this)
                    continue;
                int index = linked.IndexOf(prefab);
                if (index >= 0)
                    return offset + index;
                offset += linked.prefabs.Count;
            }
            return -1;
        }

        /// <summary>The prefab at <paramref name="index"/>, counted as <see cref="IndexOf"/> counts; null past the end.</summary>
        internal GameObject GetPrefab(int index)
        {
            if (index < 0)
                return null;
            if (index < prefabs.Count)
                return prefabs[index]?.prefab;
            index -= prefabs.Count;
            foreach (var linked in linkedNetworkPrefabs)
            {
                if (linked == null || linked == this)
                    continue;
                if (index < linked.prefabs.Count)
                    return linked.GetPrefab(index);
                index -= linked.prefabs.Count;
            }
            return null;
        }
    }
}
