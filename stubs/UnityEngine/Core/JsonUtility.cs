// Stand-in for UnityEngine's JsonUtility over Newtonsoft.Json: public and [SerializeField]
// fields (never properties) of serializable types, UnityEngine.Object references as
// {"instanceID":n}, and ISerializationCallbackReceiver's callbacks.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            return JsonConvert.SerializeObject(obj, obj.GetType(), prettyPrint ? Formatting.Indented : Formatting.None, UnityJson.Settings);
        }

        public static T FromJson<T>(string json)
        {
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{typeof(T).Name}'.");
            if (string.IsNullOrWhiteSpace(json)) return default;
            // No check here that the JSON is an object: Unity's JsonUtility throws
            // ArgumentException for a top-level array or primitive, while this stub hands it to
            // Newtonsoft.
            return JsonConvert.DeserializeObject<T>(json, UnityJson.Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, UnityJson.Settings);
        }
    }
}
