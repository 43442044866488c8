// Stand-in for UnityEngine's Resources: loads from the repo's Assets/Resources (see
// Application.AssetsPath). A path names a file without extension. What comes back depends on
// the type asked for:
// - TextAsset: the file <path>.json/.txt/.bytes/... as text and bytes.
// - GameObject or a Component type: a prefab built from <path>.json (format below); a
//   component type answers the root's component of that type.
// - ScriptableObject types: CreateInstance of the type (or of "$type" in the JSON) with its
//   fields set from the JSON object, then Awake/OnEnable.
// - any other Object type with a parameterless constructor (Sprite, Material...): a new one,
//   its fields/properties set from the JSON object.
// A missing file gives null. Assets are loaded once and shared, as in Unity.
//
// Prefab JSON: a GameObject is
//   { "name": "Hero", "tag": "Player", "layer": 8, "active": true, "static": false,
//     "localPosition": [0,0,0], "localEulerAngles": [0,90,0], "localScale": [1,1,1],
//     "components": [ { "type": "Full.Type.Name", "enabled": true, "fields": { ... } } ],
//     "children": [ { ...a GameObject... } ] }
// All keys are optional; "name" defaults to the file name. Component "type" is a full type name
// (a bare class name works when unique). "fields" sets serialized fields by name (falling back
// to any field, then a settable property, for engine types): numbers, strings, enums (name or
// number), vectors as [x,y,z] or {"x":..}, lists, nested serializable classes as objects. A
// field holding an Object takes null, {"$ref":"Child/Grandchild"} (an object of this prefab by
// path from the root, "" for the root; its component of the field's type, or of "component":
// "Type.Name"), or {"$resource":"Other/Path"} (or just the path as a string) for another
// Resources asset. Listing "UnityEngine.RectTransform" swaps the Transform for one.
// Example, Assets/Resources/Windows/Popup.json:
//   { "components": [ { "type": "UI.Popup", "fields": { "_title": { "$ref": "Title" },
//                                                        "_delay": 0.5 } } ],
//     "children": [ { "name": "Title", "components": [ { "type": "TMPro.TextMeshProUGUI" } ] } ] }
// The prefab root is not live (its scripts never run, as with a prefab asset); Instantiate it.
// When FillMissingReferences is on (default), a game component's serialized field of a
// GameObject or concrete Component type left null gets a blank child object named after the
// field holding that component (recursively for game types, a few levels deep); an abstract
// view type (TMP_Text, Graphic, LayoutGroup) gets its plainest concrete kind. A field the
// prefab's "fields" name (null too) and an [Inject] field are left alone.
// Component types are looked up in every assembly beside the program, loaded or not yet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        // Blank placeholder objects for null [SerializeField] view references of Resources-built
        // components (see above).
        public static bool FillMissingReferences { get; set; } = true;

        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt", ".md" };

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance) => LoadAsType(path, systemTypeInstance ?? typeof(Object));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, NormalizePath(path));
            var result = new List<T>();
            if (!Directory.Exists(dir)) return result.ToArray();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                var rel = Path.GetRelativePath(Root, file);
                rel = Path.ChangeExtension(rel, null).Replace(Path.DirectorySeparatorChar, '/');
                if (!seen.Add(rel)) continue;
                if (LoadAsType(rel, typeof(T)) is T asset) result.Add(asset);
            }
            return result.ToArray();
        }

        // Loads now; the request completes on the next frame, as an asynchronous load would.
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest();
            request.m_Asset = Load(path, typeof(T));
            EngineLoop.Post(request.Complete);
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // The engine's built-in assets (fonts ...): a blank object of the type, or null.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var key = "builtin:" + typeof(T).FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return cached as T;
            T made = null;
            if (!typeof(T).IsAbstract && typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                made = (T)SerializationRules.CreateInstance(typeof(T));
                made.name = Path.GetFileNameWithoutExtension(path);
            }
            s_Cache[key] = made;
            return made;
        }

        // ---- engine side ---------------------------------------------------------------------

        static string Root => Path.Combine(Application.AssetsPath, "Resources");

        static string NormalizePath(string path) => (path ?? string.Empty).Replace('\\', '/').Trim('/');

        internal static void ClearCache() => s_Cache.Clear();

        internal static Object LoadAsType(string path, Type type)
        {
            path = NormalizePath(path);
            if (path.Length == 0) return null;
            try
            {
                if (type == typeof(TextAsset))
                    return LoadText(path);
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var prefab = LoadPrefab(path);
                    if (prefab == null) return null;
                    return type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
                }
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                    return LoadScriptable(path, type);
                if (type == typeof(Object))
                {
                    var json = FindFile(path, ".json") is string f ? ReadJsonObject(f) : null;
                    if (json != null && (json.ContainsKey("components") || json.ContainsKey("children")))
                        return LoadPrefab(path);
                    if (json != null && json.ContainsKey("$type"))
                        return LoadScriptable(path, typeof(ScriptableObject)) ?? LoadOther(path, typeof(Object));
                    return LoadText(path);
                }
                return LoadOther(path, type);
            }
            catch (Exception e)
            {
                Debug.LogError($"Resources.Load(\"{path}\", {type.Name}) failed: {e}");
                return null;
            }
        }

        // <Resources>/<path><ext>, matching the case of folders and names loosely.
        static string FindFile(string path, params string[] extensions)
        {
            foreach (var ext in extensions)
            {
                var exact = Path.Combine(Root, path + ext);
                if (File.Exists(exact)) return exact;
            }
            var dir = Root;
            var parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) return null;
                var next = Directory.EnumerateDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                dir = next;
            }
            if (!Directory.Exists(dir)) return null;
            foreach (var ext in extensions)
            {
                var match = Directory.EnumerateFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), parts[^1] + ext, StringComparison.OrdinalIgnoreCase));
                if (match != null) return match;
            }
            return null;
        }

        static JObject ReadJsonObject(string file)
        {
            var token = JToken.Parse(File.ReadAllText(file));
            return token as JObject;
        }

        static string AssetName(string path) => path.Substring(path.LastIndexOf('/') + 1);

        static TextAsset LoadText(string path)
        {
            var key = "text:" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return cached as TextAsset;
            var file = FindFile(path, s_TextExtensions);
            TextAsset asset = null;
            if (file != null)
            {
                asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = AssetName(path);
            }
            s_Cache[key] = asset;
            return asset;
        }

        static GameObject LoadPrefab(string path)
        {
            var key = "prefab:" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return cached as GameObject;
            var file = FindFile(path, ".json");
            GameObject prefab = null;
            if (file != null)
            {
                var json = ReadJsonObject(file) ?? throw new FormatException($"{file}: a prefab must be a JSON object.");
                prefab = PrefabBuilder.Build(json, AssetName(path));
            }
            s_Cache[key] = prefab;
            return prefab;
        }

        static ScriptableObject LoadScriptable(string path, Type type)
        {
            var key = "asset:" + path;
            if (s_Cache.TryGetValue(key, out var cached))
                return type.IsInstanceOfType(cached) ? (ScriptableObject)cached : null;
            var file = FindFile(path, ".json");
            if (file == null) return null;
            return ScriptableFromJson(ReadJsonObject(file) ?? new JObject(), type, AssetName(path), so => s_Cache[key] = so);
        }

        // A ScriptableObject of the type asked (or of its "$type") from a JSON object; made is
        // told of it before its fields are set, so a reference back to it can be answered.
        internal static ScriptableObject ScriptableFromJson(JObject json, Type type, string name, Action<ScriptableObject> made)
        {
            var actual = type;
            if (json.TryGetValue("$type", out var typeName))
            {
                var named = TypeByName((string)typeName);
                if (named != null && type.IsAssignableFrom(named)) actual = named;
                else if (named != null) return null;
            }
            if (actual.IsAbstract) return null;
            var so = ScriptableObject.CreateUnawakened(actual);
            so.name = name;
            made?.Invoke(so);
            UnityJson.Populate(so, json);
            SerializationRules.Normalize(so);
            if (so is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            so.AwakeAndEnable();
            return so;
        }

        static Object LoadOther(string path, Type type)
        {
            var key = "asset:" + type.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return cached;
            var file = FindFile(path, ".json");
            var asset = file != null ? OtherFromJson(ReadJsonObject(file), type, AssetName(path)) : null;
            s_Cache[key] = asset;
            return asset;
        }

        // An asset of a type with a parameterless constructor, its fields set from a JSON object.
        internal static Object OtherFromJson(JObject json, Type type, string name)
        {
            if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return null;
            var asset = (Object)SerializationRules.CreateInstance(type);
            asset.name = name;
            UnityJson.Populate(asset, json);
            return asset;
        }

        // A type by full name in any loaded assembly, else by unique simple name.
        internal static Type TypeByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var known)) return known;
                var result = FindType(name);
                if (result != null) s_Types[name] = result;
                return result;
            }
        }

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        // As Unity loads every script assembly at start, the assemblies beside the program are
        // loaded before a type is looked up, whether or not anything used them yet.
        static bool s_AssembliesLoaded;

        static void LoadProgramAssemblies()
        {
            if (s_AssembliesLoaded) return;
            s_AssembliesLoaded = true;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (loaded.Contains(Path.GetFileNameWithoutExtension(file))) continue;
                try { Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch (Exception) { }
            }
        }

        static Type FindType(string name)
        {
            var t = Type.GetType(name);
            if (t != null) return t;
            LoadProgramAssemblies();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in assemblies)
            {
                t = a.GetType(name);
                if (t != null) return t;
            }
            Type found = null;
            foreach (var a in assemblies)
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var x in types)
                {
                    if (x.Name != name) continue;
                    if (found != null && found != x) return null; // ambiguous
                    found = x;
                }
            }
            return found;
        }
    }

    // Builds the prefab GameObject of a Resources JSON file (format at the top of Resources).
    internal static class PrefabBuilder
    {
        [ThreadStatic] static GameObject s_Root;

        const int PlaceholderDepth = 4;

        public static GameObject Build(JObject json, string defaultName)
        {
            var pending = new List<(Component component, JObject fields)>();
            var built = new List<Component>();
            var root = BuildObject(json, null, defaultName, pending, built);
            var previous = s_Root;
            s_Root = root;
            try
            {
                foreach (var (component, fields) in pending)
                    UnityJson.Populate(component, fields);
            }
            finally
            {
                s_Root = previous;
            }
            foreach (var c in built)
            {
                if (c is Transform || SerializationRules.IsEngineType(c.GetType())) continue;
                SerializationRules.Normalize(c);
            }
            if (Resources.FillMissingReferences)
            {
                var named = pending.ToDictionary(p => p.component, p => p.fields);
                foreach (var c in built)
                    FillMissing(c, 0, new HashSet<Type> { c.GetType() }, named.TryGetValue(c, out var fields) ? fields : null);
            }
            foreach (var c in built)
                if (c is ISerializationCallbackReceiver r)
                {
                    try { r.OnAfterDeserialize(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            return root;
        }

        static GameObject BuildObject(JObject json, Transform parent, string defaultName, List<(Component, JObject)> pending, List<Component> built)
        {
            var go = new GameObject((string)json["name"] ?? defaultName);
            if (parent == null) go.m_IsAsset = true;
            else go.m_Transform.SetParentInternal(parent, false);
            if (json.TryGetValue("tag", out var tag)) go.tag = (string)tag;
            if (json.TryGetValue("layer", out var layer)) go.layer = (int)layer;
            if (json.TryGetValue("active", out var active)) go.m_ActiveSelf = (bool)active;
            if (json.TryGetValue("static", out var isStatic)) go.isStatic = (bool)isStatic;

            var claimed = new HashSet<Component>();
            if (json["components"] is JArray components)
            {
                foreach (var entry in components.OfType<JObject>())
                {
                    var typeName = (string)entry["type"];
                    var type = Resources.TypeByName(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogError($"Resources prefab '{go.name}': no component type '{typeName}'.");
                        continue;
                    }
                    var component = go.m_Components.FirstOrDefault(c => c.GetType() == type && !claimed.Contains(c))
                                    ?? go.AddComponent(type);
                    if (component == null) continue;
                    claimed.Add(component);
                    if (entry.TryGetValue("enabled", out var enabled))
                    {
                        if (component is Behaviour b) b.m_Enabled = (bool)enabled;
                        else component.GetType().GetProperty("enabled")?.SetValue(component, (bool)enabled);
                    }
                    if (entry["fields"] is JObject fields)
                        pending.Add((component, fields));
                }
            }
            built.AddRange(go.m_Components);

            var tr = go.m_Transform;
            if (json.TryGetValue("localPosition", out var lp)) tr.m_LocalPosition = (Vector3)UnityJson.ToValue(lp, typeof(Vector3));
            if (json.TryGetValue("localEulerAngles", out var le)) tr.m_LocalRotation = Quaternion.Euler((Vector3)UnityJson.ToValue(le, typeof(Vector3)));
            if (json.TryGetValue("localRotation", out var lr)) tr.m_LocalRotation = (Quaternion)UnityJson.ToValue(lr, typeof(Quaternion));
            if (json.TryGetValue("localScale", out var ls)) tr.m_LocalScale = (Vector3)UnityJson.ToValue(ls, typeof(Vector3));

            if (json["children"] is JArray children)
                foreach (var child in children.OfType<JObject>())
                    BuildObject(child, tr, "GameObject", pending, built);
            return go;
        }

        // {"$ref": path} while a prefab's fields are being set.
        public static Object ResolveReference(string path, string componentType, Type fieldType)
        {
            var root = s_Root;
            if (root == null) return null;
            path = (path ?? string.Empty).Trim('/');
            Transform target = path.Length == 0 || path == "." ? root.m_Transform : root.m_Transform.Find(path);
            if (target == null)
            {
                Debug.LogWarning($"Resources prefab '{root.name}': no object at \"{path}\".");
                return null;
            }
            if (!string.IsNullOrEmpty(componentType))
                return target.gameObject.GetComponent(Resources.TypeByName(componentType) ?? typeof(void));
            if (fieldType == typeof(GameObject) || fieldType == typeof(Object)) return target.gameObject;
            if (typeof(Component).IsAssignableFrom(fieldType)) return target.gameObject.GetComponent(fieldType);
            return null;
        }

        // An abstract view type gets the plainest concrete kind of it as its placeholder.
        static readonly Dictionary<string, string> s_AbstractPlaceholders = new Dictionary<string, string>
        {
            ["TMPro.TMP_Text"] = "TMPro.TextMeshProUGUI",
            ["UnityEngine.UI.Graphic"] = "UnityEngine.UI.Image",
            ["UnityEngine.UI.MaskableGraphic"] = "UnityEngine.UI.Image",
            ["UnityEngine.UI.LayoutGroup"] = "UnityEngine.UI.VerticalLayoutGroup",
            ["UnityEngine.UI.HorizontalOrVerticalLayoutGroup"] = "UnityEngine.UI.VerticalLayoutGroup",
        };

        static Type PlaceholderTypeFor(Type abstractType)
        {
            return s_AbstractPlaceholders.TryGetValue(abstractType.FullName ?? string.Empty, out var name)
                ? typeof(Resources).Assembly.GetType(name)
                : null;
        }

        // A field the prefab sets (to null too) keeps its value, and an [Inject] field is the
        // container's to fill.
        static void FillMissing(Component c, int depth, HashSet<Type> chain, JObject setFields = null)
        {
            if (depth >= PlaceholderDepth || c is Transform || SerializationRules.IsEngineType(c.GetType())) return;
            foreach (var f in SerializationRules.GetFields(c.GetType()))
            {
                var ft = f.FieldType;
                if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft)) continue;
                if (setFields != null && setFields.ContainsKey(f.Name)) continue;
                if (f.CustomAttributes.Any(a => a.AttributeType.Name == "InjectAttribute")) continue;
                var placeholderType = ft.IsAbstract ? PlaceholderTypeFor(ft) : ft;
                if (placeholderType == null || ft.IsInterface || chain.Contains(ft)) continue;
                if (f.GetValue(c) is Object existing && existing != null) continue;

                var child = new GameObject(f.Name);
                child.m_Transform.SetParentInternal(c.transform, false);
                var parentTransformType = c.transform.GetType();
                if (parentTransformType != typeof(Transform)) child.AddComponent(parentTransformType);
                Object value;
                if (ft == typeof(GameObject)) value = child;
                else value = child.GetComponent(ft) ?? child.AddComponent(placeholderType);
                f.SetValue(c, value);
                if (value is Component vc && !SerializationRules.IsEngineType(ft))
                {
                    SerializationRules.Normalize(vc);
                    var next = new HashSet<Type>(chain) { ft };
                    FillMissing(vc, depth + 1, next);
                }
            }
        }
    }
}
