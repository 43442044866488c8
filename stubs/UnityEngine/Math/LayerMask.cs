// Stands in for UnityEngine.LayerMask: a 32-bit mask of layers, interchangeable with int, and the
// project's layer-name table (the engine keeps it in the project settings, absent here).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonConverter(typeof(LayerMaskJsonConverter))]
    public struct LayerMask
    {
        private int _mask;

        [JsonIgnore]
        public int value
        {
            get => _mask;
            set => _mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };

        // Layers 0-5 are the engine's built-in ones; 8-13 are the numbers src hard-codes
        // (HeroController, ItemObj, PeacefulZone, NpcController).
        private static readonly string[] LayerNames = CreateDefaultNames();

        private static string[] CreateDefaultNames()
        {
            var names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Player";
            names[9] = "Enemy";
            names[10] = "Item";
            names[11] = "Ground";
            names[12] = "IgnorePlayerClick";
            names[13] = "Npc";
            return names;
        }

        /// <summary>The layer's name, or "" for an unnamed or out-of-range layer.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= LayerNames.Length)
                return string.Empty;
            lock (LayerNames)
                return LayerNames[layer] ?? string.Empty;
        }

        /// <summary>The layer with this exact name, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            lock (LayerNames)
                return Array.IndexOf(LayerNames, layerName);
        }

        /// <summary>
        /// Names a layer (null or "" clears it). Stand-in only: the engine reads names from the
        /// project settings, so the host sets any it needs beyond the defaults.
        /// </summary>
        public static void SetLayerName(int layer, string layerName)
        {
            if (layer < 0 || layer >= LayerNames.Length)
                throw new ArgumentOutOfRangeException(nameof(layer), "A layer is 0..31.");
            lock (LayerNames)
                LayerNames[layer] = string.IsNullOrEmpty(layerName) ? null : layerName;
        }
    }

    /// <summary>Writes a LayerMask as its int; reads an int or an object with "value" or "m_Bits".</summary>
    internal sealed class LayerMaskJsonConverter : JsonConverter<LayerMask>
    {
        public override void WriteJson(JsonWriter writer, LayerMask value, JsonSerializer serializer) =>
            writer.WriteValue(value.value);

        public override LayerMask ReadJson(JsonReader reader, Type objectType, LayerMask existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                    return unchecked((int)Convert.ToInt64(reader.Value));
                case JsonToken.Null:
                    return existingValue;
                case JsonToken.StartObject:
                    var obj = Newtonsoft.Json.Linq.JObject.Load(reader);
                    var token = obj["value"] ?? obj["m_Bits"];
                    return token != null ? token.ToObject<int>() : 0;
                default:
                    throw new JsonSerializationException("Expected an int or an object for LayerMask, got " + reader.TokenType + ".");
            }
        }
    }
}
