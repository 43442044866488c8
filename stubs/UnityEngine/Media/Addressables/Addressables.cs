// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets) and the parts of
// UnityEngine.ResourceManagement that src names. It loads content in a plain format of its own
// (stubs/WorldContent/build_content.py writes it):
// - a catalog (catalog.bin), JSON: { "bundles": [ { "id": "<load id>", "size": n } ],
//   "assets": [ { "address": "world/items", "type": "UnityEngine.GameObject", "name": "Items",
//   "bundles": [2, 0] } ] }; an asset's "bundles" index the catalog's bundles: first the one
//   holding it, then those holding the assets it refers to (directly or not);
// - bundles (<32 hex>.bundle), JSON: { "assets": { "<name>": <asset> } }, each asset in the JSON
//   format Resources reads (a prefab, a ScriptableObject with its "$type", or another asset of
//   the type asked, such as an animation clip or controller); a field may also
//   refer to an asset of the same or another bundle by {"$asset":"<name>"}.
// Catalog and bundle ids pass through InternalIdTransformFunc and are read from file: or http:
// URIs or a local path. Reads run off the main thread; handles complete in the player loop. A
// bundle is parsed once and each of its assets built once while a handle holds it; Release lets
// it go. Bundles fetched over HTTP stay in memory for the process (DownloadDependenciesAsync
// fetches them ahead; ComputeSize is then 0, as it is for local bundles).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly ResourceManager s_ResourceManager = new ResourceManager();
        static readonly HttpClient s_Http = new HttpClient();
        // Bundles fetched over HTTP, by their transformed id.
        static readonly ConcurrentDictionary<string, byte[]> s_Downloaded = new ConcurrentDictionary<string, byte[]>();
        // Bundles held by asset handles, by their transformed id.
        static readonly Dictionary<string, LoadedBundle> s_Loaded = new Dictionary<string, LoadedBundle>();
        static readonly List<IResourceLocator> s_Locators = new List<IResourceLocator>();

        static Addressables()
        {
            EngineLoop.Resetting += () =>
            {
                s_Loaded.Clear();
                s_Locators.Clear();
                s_Downloaded.Clear();
                InternalIdTransformFunc = null;
            };
        }

        // Maps a location to the id that is actually loaded.
        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public static ResourceManager ResourceManager => s_ResourceManager;

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath)
        {
            var operation = new AddressablesOperation();
            var id = TransformedId(new ContentLocation(catalogPath, null, null, null));
            Run(operation, async () => ContentCatalog.Parse(JObject.Parse(System.Text.Encoding.UTF8.GetString(await ReadAsync(id, null, false)))), catalog =>
            {
                s_Locators.Add(catalog);
                return catalog;
            });
            return new AsyncOperationHandle<IResourceLocator> { m_Operation = operation };
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location)
        {
            var operation = new AddressablesOperation();
            var ids = location.HasDependencies ? location.Dependencies.Select(TransformedId).ToList() : new List<string>();
            Run(operation, async () =>
            {
                var data = new byte[ids.Count][];
                for (int i = 0; i < ids.Count; i++)
                    data[i] = await ReadAsync(ids[i], null);
                return data;
            }, data =>
            {
                if (ids.Count == 0) throw new InvalidDataException("Asset '" + location.InternalId + "' names no bundle.");
                // Held by the handle as each is taken, so Release lets go of them even if the build fails.
                for (int i = 0; i < ids.Count; i++)
                    operation.bundles.Add(Acquire(ids[i], data[i]));
                return LoadedBundle.Build(operation.bundles, location.InternalId, typeof(TObject))
                       ?? throw new InvalidDataException("Bundle " + ids[0] + " holds no " + typeof(TObject).Name + " '" + location.InternalId + "'.");
            });
            return new AsyncOperationHandle<TObject> { m_Operation = operation };
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(IList<IResourceLocation> locations, bool autoReleaseHandle = false)
        {
            var operation = new AddressablesOperation();
            var bundles = locations.Select(l => (id: TransformedId(l), size: (l.Data as AssetBundleRequestOptions)?.bundleSize ?? 0)).ToList();
            operation.totalBytes = bundles.Sum(b => b.size);
            Run(operation, async () =>
            {
                foreach (var (id, _) in bundles)
                    await ReadAsync(id, n => Interlocked.Add(ref operation.downloadedBytes, n));
                return true;
            }, done => (object)done);
            var handle = new AsyncOperationHandle(operation);
            if (autoReleaseHandle) Release(handle);
            return handle;
        }

        public static void RemoveResourceLocator(IResourceLocator locator) => s_Locators.Remove(locator);

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Addressables.Release was called on an invalid operation handle.");
                return;
            }
            handle.m_Operation.released = true;
            foreach (var bundle in handle.m_Operation.bundles)
                if (--bundle.references == 0)
                    s_Loaded.Remove(bundle.id);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        // ---- loading ---------------------------------------------------------------------------

        internal static string TransformedId(IResourceLocation location)
            => InternalIdTransformFunc?.Invoke(location) ?? location.InternalId;

        internal static bool IsKeptOrLocal(string id)
            => s_Downloaded.ContainsKey(id) || !Uri.TryCreate(id, UriKind.Absolute, out var uri) || uri.IsFile;

        // Reads off the main thread, then finishes (and builds) on it.
        static void Run<T>(AddressablesOperation operation, Func<Task<T>> read, Func<T, object> finish)
        {
            Task.Run(read).ContinueWith(task => EngineLoop.Post(() =>
            {
                try
                {
                    if (task.Exception != null) throw task.Exception.GetBaseException();
                    operation.result = finish(task.Result);
                    operation.status = AsyncOperationStatus.Succeeded;
                }
                catch (Exception e)
                {
                    operation.exception = e;
                    operation.status = AsyncOperationStatus.Failed;
                }
            }));
        }

        // A bundle fetched over HTTP is kept (keep); a catalog is fetched each time.
        static async Task<byte[]> ReadAsync(string id, Action<int> progress, bool keep = true)
        {
            if (s_Downloaded.TryGetValue(id, out var kept)) return kept;
            if (IsKeptOrLocal(id))
                return await File.ReadAllBytesAsync(Uri.TryCreate(id, UriKind.Absolute, out var file) ? file.LocalPath : id);
            using var response = await s_Http.GetAsync(id, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            using var source = await response.Content.ReadAsStreamAsync();
            var body = new MemoryStream();
            var buffer = new byte[64 * 1024];
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                body.Write(buffer, 0, read);
                progress?.Invoke(read);
            }
            return keep ? s_Downloaded[id] = body.ToArray() : body.ToArray();
        }

        static LoadedBundle Acquire(string id, byte[] data)
        {
            if (!s_Loaded.TryGetValue(id, out var bundle))
                s_Loaded[id] = bundle = new LoadedBundle(id, JObject.Parse(System.Text.Encoding.UTF8.GetString(data)));
            bundle.references++;
            return bundle;
        }
    }

    // A bundle's assets as JSON, each built on first use.
    internal sealed class LoadedBundle
    {
        public readonly string id;
        public int references;
        readonly JObject m_Assets;
        readonly Dictionary<string, Object> m_Built = new Dictionary<string, Object>();
        readonly HashSet<string> m_Building = new HashSet<string>();

        public LoadedBundle(string id, JObject json)
        {
            this.id = id;
            m_Assets = json["assets"] as JObject ?? throw new InvalidDataException("Bundle " + id + " has no assets.");
        }

        // The named asset of the first bundle, as the type asked; {"$asset"} references in it
        // are looked up in all the bundles given.
        public static Object Build(List<LoadedBundle> bundles, string name, Type type)
        {
            var previous = UnityObjectReferenceConverter.AssetResolver;
            UnityObjectReferenceConverter.AssetResolver = (other, otherType) =>
                bundles.FirstOrDefault(b => b.m_Assets.ContainsKey(other))?.Get(other, otherType);
            try { return bundles[0].Get(name, type); }
            finally { UnityObjectReferenceConverter.AssetResolver = previous; }
        }

        Object Get(string name, Type type)
        {
            if (!m_Built.TryGetValue(name, out var asset))
            {
                if (!(m_Assets[name] is JObject json)) return null;
                if (!m_Building.Add(name)) throw new InvalidDataException("Asset '" + name + "' refers back to itself through other assets.");
                try
                {
                    bool prefab = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || json.ContainsKey("components") || json.ContainsKey("children");
                    bool scriptable = typeof(ScriptableObject).IsAssignableFrom(type) || json.ContainsKey("$type") || type.IsAbstract;
                    asset = prefab
                        ? PrefabBuilder.Build(json, name)
                        : scriptable
                            ? Resources.ScriptableFromJson(json, typeof(ScriptableObject).IsAssignableFrom(type) ? type : typeof(ScriptableObject), name, so => m_Built[name] = so)
                            : Resources.OtherFromJson(json, type, name);
                    m_Built[name] = asset;
                }
                finally { m_Building.Remove(name); }
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    // The locations of a loaded catalog, by address.
    internal sealed class ContentCatalog : IResourceLocator
    {
        readonly Dictionary<string, List<ContentLocation>> m_Locations = new Dictionary<string, List<ContentLocation>>(StringComparer.Ordinal);

        public static ContentCatalog Parse(JObject json)
        {
            var bundles = ((JArray)json["bundles"]).Select(b => new ContentLocation((string)b["id"],
                new AssetBundleRequestOptions { bundleSize = (long?)b["size"] ?? 0 }, null, null)).ToList();
            var catalog = new ContentCatalog();
            foreach (var asset in (JArray)json["assets"])
            {
                var type = Resources.TypeByName((string)asset["type"]) ?? throw new InvalidDataException("Catalog names an unknown type " + asset["type"] + ".");
                var dependencies = ((JArray)asset["bundles"]).Select(i => (IResourceLocation)bundles[(int)i]).ToList();
                var address = (string)asset["address"];
                if (!catalog.m_Locations.TryGetValue(address, out var list))
                    catalog.m_Locations[address] = list = new List<ContentLocation>();
                list.Add(new ContentLocation((string)asset["name"], null, dependencies, type));
            }
            return catalog;
        }

        public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
        {
            locations = null;
            if (!(key is string address) || !m_Locations.TryGetValue(address, out var list)) return false;
            var found = list.Where(l => type == null || type == typeof(object) || type.IsAssignableFrom(l.resourceType)).ToList<IResourceLocation>();
            if (found.Count == 0) return false;
            locations = found;
            return true;
        }
    }

    internal sealed class ContentLocation : IResourceLocation
    {
        public readonly Type resourceType;

        public ContentLocation(string internalId, object data, IList<IResourceLocation> dependencies, Type type)
        {
            InternalId = internalId;
            Data = data;
            Dependencies = dependencies ?? new List<IResourceLocation>();
            resourceType = type;
        }

        public string InternalId { get; }
        public object Data { get; }
        public bool HasDependencies => Dependencies.Count > 0;
        public IList<IResourceLocation> Dependencies { get; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        object Data { get; }
        bool HasDependencies { get; }
        IList<IResourceLocation> Dependencies { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public class AssetBundleRequestOptions
    {
        // The bundle's size in bytes, from the catalog.
        internal long bundleSize;

        public bool UseUnityWebRequestForLocalBundles { get; set; }

        // Bytes still to download for the bundle: none when it is local or already fetched.
        public virtual long ComputeSize(IResourceLocation location, ResourceManager resourceManager)
            => AddressableAssets.Addressables.IsKeptOrLocal(AddressableAssets.Addressables.TransformedId(location)) ? 0 : bundleSize;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None = 0,
        Succeeded = 1,
        Failed = 2,
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
    }

    internal sealed class AddressablesOperation
    {
        public volatile AsyncOperationStatus status;
        public Exception exception;
        public object result;
        public bool released;
        public long downloadedBytes;
        public long totalBytes;
        // The bundles an asset handle holds.
        public List<AddressableAssets.LoadedBundle> bundles = new List<AddressableAssets.LoadedBundle>();
    }

    public struct AsyncOperationHandle
    {
        internal AddressablesOperation m_Operation;

        internal AsyncOperationHandle(AddressablesOperation operation)
        {
            m_Operation = operation;
        }

        public bool IsValid() => m_Operation != null && !m_Operation.released;

        public bool IsDone => m_Operation != null && m_Operation.status != AsyncOperationStatus.None;

        public AsyncOperationStatus Status => m_Operation?.status ?? AsyncOperationStatus.None;

        public Exception OperationException => m_Operation?.exception;

        public object Result => m_Operation?.result;

        public DownloadStatus GetDownloadStatus() => new DownloadStatus
        {
            TotalBytes = m_Operation?.totalBytes ?? 0,
            DownloadedBytes = m_Operation == null ? 0 : Interlocked.Read(ref m_Operation.downloadedBytes),
            IsDone = IsDone,
        };
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal AddressablesOperation m_Operation;

        public bool IsValid() => m_Operation != null && !m_Operation.released;

        public bool IsDone => m_Operation != null && m_Operation.status != AsyncOperationStatus.None;

        public AsyncOperationStatus Status => m_Operation?.status ?? AsyncOperationStatus.None;

        public Exception OperationException => m_Operation?.exception;

        public TObject Result => m_Operation?.result is TObject value ? value : default;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.m_Operation);
    }
}
