// Stand-in for UnityEngine.Material and UnityEngine.Shader: plain rendering assets that keep what
// is written to them. A material holds named properties (colours, floats, textures with offset and
// scale); nothing is drawn. Shader.PropertyToID gives a stable id per name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>(StringComparer.Ordinal);
        static readonly List<string> s_Names = new List<string> { null };
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>(StringComparer.Ordinal);

        // Property names a material of this shader has before anything is written to it (a JSON
        // shader asset may list them; Shader.Find shaders have _Color and _MainTex).
        List<string> m_PropertyNames = new List<string>();

        Shader() { }

        Shader(string name)
        {
            this.name = name;
            m_PropertyNames.Add("_Color");
            m_PropertyNames.Add("_MainTex");
        }

        // There is no graphics device to refuse a shader.
        public bool isSupported => true;

        // The shader of that name (one object per name).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Found)
            {
                if (!s_Found.TryGetValue(name, out var shader) || shader == null)
                    s_Found[name] = shader = new Shader(name);
                return shader;
            }
        }

        // A stable id per property name, for the life of the process.
        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id))
                {
                    id = s_Names.Count;
                    s_Names.Add(name);
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids) return id > 0 && id < s_Names.Count ? s_Names[id] : null;
        }

        internal bool Declares(string property) => m_PropertyNames != null && m_PropertyNames.Contains(property);
    }

    public class Material : Object
    {
        internal enum PropertyKind { Float, Color, Texture }

        [Serializable]
        internal sealed class Property
        {
            public string name;
            public PropertyKind kind;
            public float floatValue;
            public Color colorValue;
            public Texture texture;
            public Vector2 offset;
            public Vector2 scale = Vector2.one;

            public Property Copy() => (Property)MemberwiseClone();
        }

        Shader m_Shader;
        List<Property> m_Properties = new List<Property>();
        bool m_EnableInstancing;

        Material() { }

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = string.Empty;
        }

        // A copy of the source: its shader and properties.
        public Material(Material source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            foreach (var p in source.Props) m_Properties.Add(p.Copy());
            m_EnableInstancing = source.m_EnableInstancing;
            name = source.name;
        }

        List<Property> Props => m_Properties ??= new List<Property>();

        public Shader shader
        {
            get => m_Shader;
            set => m_Shader = value;
        }

        public bool enableInstancing
        {
            get => m_EnableInstancing;
            set => m_EnableInstancing = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset("_MainTex");
            set => SetTextureOffset("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale("_MainTex");
            set => SetTextureScale("_MainTex", value);
        }

        // True when the material holds the property or its shader declares it.
        public bool HasProperty(string name) => name != null && (Find(name) != null || (m_Shader != null && m_Shader.Declares(name)));
        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));

        public void SetFloat(string name, float value) => Get(name, PropertyKind.Float).floatValue = value;
        public void SetFloat(int nameID, float value) => SetFloat(NameOf(nameID), value);
        public float GetFloat(string name) => Find(name)?.floatValue ?? 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));

        public void SetColor(string name, Color value) => Get(name, PropertyKind.Color).colorValue = value;
        public void SetColor(int nameID, Color value) => SetColor(NameOf(nameID), value);
        // An unset colour reads as white for _Color (as a fresh material shows) and clear otherwise.
        public Color GetColor(string name) => Find(name)?.colorValue ?? (name == "_Color" ? Color.white : default);
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));

        public void SetTexture(string name, Texture value) => Get(name, PropertyKind.Texture).texture = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(NameOf(nameID), value);
        public Texture GetTexture(string name) => Find(name)?.texture;
        public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID));

        public void SetTextureOffset(string name, Vector2 value) => Get(name, PropertyKind.Texture).offset = value;
        public Vector2 GetTextureOffset(string name) => Find(name)?.offset ?? Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => Get(name, PropertyKind.Texture).scale = value;
        public Vector2 GetTextureScale(string name) => Find(name)?.scale ?? Vector2.one;

        // Names of the texture properties the material holds (and _MainTex when its shader has one).
        public string[] GetTexturePropertyNames()
        {
            var names = new List<string>();
            foreach (var p in Props)
                if (p.kind == PropertyKind.Texture) names.Add(p.name);
            if (!names.Contains("_MainTex") && m_Shader != null && m_Shader.Declares("_MainTex")) names.Add("_MainTex");
            return names.ToArray();
        }

        Property Find(string name)
        {
            if (name == null) return null;
            foreach (var p in Props)
                if (p.name == name) return p;
            return null;
        }

        Property Get(string name, PropertyKind kind)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            var p = Find(name);
            if (p == null)
            {
                p = new Property { name = name, kind = kind };
                Props.Add(p);
            }
            return p;
        }

        static string NameOf(int nameID)
            => Shader.IdToName(nameID) ?? throw new ArgumentException("Unknown shader property id " + nameID + ".", nameof(nameID));
    }
}
