using System.Collections.Generic;
using System;
using UnityEngine;

namespace Tools
{
    /// <summary>
    /// Dictionary that Unity can serialize by mirroring entries into parallel key and value lists.
    /// </summary>
    [Serializable]
    public class ClientSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> keys = new();
        [SerializeField] private List<TValue> values = new();

        /// <summary>
        /// Serialization callback invoked by Unity before serialization to populate serializable lists.
        /// </summary>
        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (var kvp in this)
            {
                keys.Add(kvp.Key);
                values.Add(kvp.Value);
            }
        }

        /// <summary>
        /// Deserialization callback invoked by Unity to rebuild the dictionary from the serialized lists.
        /// </summary>
        public void OnAfterDeserialize()
        {
            Clear();

            // Mismatched list lengths drop the extra entries; duplicate keys keep the last value.
            for (int i = 0; i < Math.Min(keys.Count, values.Count); i++)
                this[keys[i]] = values[i];
        }
    }
}
