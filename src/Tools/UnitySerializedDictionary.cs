/*
 * Makes a Dictionary serializable by Unity. Before serialization every pair is copied into two
 * parallel lists, and after deserialization the dictionary is rebuilt pair by pair from matching
 * indexes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tools
{
    public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<TKey> keyData = new();

        [SerializeField]
        private List<TValue> valueData = new();

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            Clear();
            // Only indexes present in both lists are read, so extra keys or values are dropped. A
            // repeated key keeps its last value.
            for (int i = 0; i < keyData.Count && i < valueData.Count; i++)
            {
                this[keyData[i]] = valueData[i];
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            keyData.Clear();
            valueData.Clear();

            foreach (var kvp in this)
            {
                keyData.Add(kvp.Key);
                valueData.Add(kvp.Value);
            }
        }
    }
}
