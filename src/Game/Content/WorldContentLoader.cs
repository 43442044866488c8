/*
 * Builds a WorldContent object from Addressables content catalogs fetched at runtime, or returns
 * an empty "builtin" object when no content source or version applies. A client asks a version
 * endpoint for a release version and loads the catalog for that version and its platform folder. A
 * server fetches a release manifest, takes the SHA-256 of the manifest as the version, and uses
 * embedded, cached or freshly downloaded and hash-checked bundles from local disk. Both paths then
 * load and bound-check the quest, item, network-prefab and location assets, plus a localization
 * table on clients only. Each load handle is retained by the WorldContent, and the catalog locator
 * is removed again before LoadAsync returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.Networking;
using PurrNet;
using NorroVel.Localizations;
using Game.Locations;
using Game.Quest;
using Menu;

namespace Game.Content
{
    public static class WorldContentLoader
    {
        /// <summary>
        /// Name of the catalog file inside each content directory, and the manifest key that gets
        /// the smaller catalog size cap.
        /// </summary>
        public const string CATALOG_FILE = "catalog.bin";

        /// <summary>
        /// Manifest fetched from the content root; its SHA-256 hex digest becomes the server
        /// content version.
        /// </summary>
        private const string RELEASE_MANIFEST = "release.sha256";
        /// <summary>
        /// Package folder name, used both as a manifest path prefix and as a folder under the
        /// download and embedded directories.
        /// </summary>
        private const string SERVER_PACKAGE = "LinuxServer";
        private const string SERVER_IMAGE_CONTENT = "WorldContentServer";
        private const string SERVER_VERSION_URL =
            "https://content.example/auth/api/v1/public/content-version";
        /// <summary>
        /// Matches one whole manifest line: 64 lowercase hex digits (group 1), two spaces, the
        /// package prefix, then a file name (group 2) that is either 32 hex digits plus ".bundle",
        /// "catalog.bin" or "catalog.hash". Because of the anchors, group 2 can never contain a
        /// slash.
        /// </summary>
        private static readonly Regex SERVER_FILE = new(
            @"\A([0-9a-f]{64})  " + SERVER_PACKAGE +
            @"/([0-9a-f]{32}\.bundle|catalog\.(?:bin|hash))\z");
        /// <summary>
        /// Largest version response accepted; VersionDownloadHandler aborts the request once more
        /// bytes than this arrive.
        /// </summary>
        private const int MAX_VERSION_BYTES = 66;
        private const int MAX_CATALOG_BYTES = 16 * 1024 * 1024;
        private const int MAX_RELEASE_MANIFEST_BYTES = 4 * 1024 * 1024;
        /// <summary>
        /// Used both as the manifest download deadline and as the version request timeout in
        /// seconds.
        /// </summary>
        private const int MANIFEST_TIMEOUT_SECONDS = 10;
        /// <summary>
        /// Caps the manifest at 4098 package entries.
        /// </summary>
        private const int MAX_SERVER_FILES = 4096 + 2;
        /// <summary>
        /// Total byte budget shared by all package files, in both the download loop and the cache
        /// check.
        /// </summary>
        private const long MAX_SERVER_PACKAGE_BYTES = 1024L * 1024 * 1024;
        /// <summary>
        /// Locations loaded for every non-builtin content set, in this order; DownloadBundlesAsync
        /// walks the same list.
        /// </summary>
        private static readonly LocationsType[] LOCATIONS =
        {
            LocationsType.TalkingIsland,
            LocationsType.GludinIsland,
            LocationsType.GludinDandeon
        };

        /// <summary>
        /// Thrown only on clients, when the catalog itself fails to load, and keeps the version
        /// that was being loaded.
        /// </summary>
        public sealed class CatalogLoadException : Exception
        {
            public CatalogLoadException(string version, Exception innerException)
                : base("Could not load world content catalog for server release " + version + ".",
                    innerException)
            {
                Version = version;
            }

            public string Version { get; }
        }

        /// <summary>
        /// Download handler that keeps at most MAX_VERSION_BYTES of the response in its own buffer.
        /// </summary>
        private sealed class VersionDownloadHandler : DownloadHandlerScript
        {
            /// <summary>
            /// Holds the accumulated bytes; _size counts how many are valid.
            /// </summary>
            private readonly byte[] _version = new byte[MAX_VERSION_BYTES];
            private int _size;

            public VersionDownloadHandler() : base(new byte[MAX_VERSION_BYTES])
            {
            }

            /// <summary>
            /// Returning false makes UnityWebRequest abort, so a response that would overflow the
            /// buffer fails rather than being cut short. Example: after 60 bytes, a 10-byte chunk
            /// is refused because only 6 bytes are left.
            /// </summary>
            protected override bool ReceiveData(byte[] data, int dataLength)
            {
                if (dataLength > _version.Length - _size)
                {
                    return false;
                }

                Array.Copy(data, 0, _version, _size, dataLength);
                _size += dataLength;
                return true;
            }

            /// <summary>
            /// Decodes only the filled part of the buffer as ASCII; ParseVersion trims it and
            /// checks it.
            /// </summary>
            protected override string GetText()
            {
                return Encoding.ASCII.GetString(_version, 0, _size);
            }
        }
        /// <summary>
        /// Resolves the content directory and version, loads the catalog, validates every required
        /// asset, and returns a WorldContent that holds the handles. When no content source is
        /// configured, or the version is "builtin", it returns an empty WorldContent("builtin").
        /// downloadProgress receives (downloaded, total) byte counts and is used only by clients.
        /// </summary>
        public static async UniTask<WorldContent> LoadAsync(
            bool server,
            string clientUrl,
            CancellationToken token,
            Action<long, long> downloadProgress = null)
        {
            // The environment variable takes precedence over clientUrl for both clients and
            // servers.
            var sourceUrl = Environment.GetEnvironmentVariable("WOH_CONTENT_URL");
            if (string.IsNullOrWhiteSpace(sourceUrl))
            {
                sourceUrl = clientUrl;
            }

            Uri directory;
            string version;
            // Servers fall back to a fixed default root when no URL is given; clients without a
            // URL go straight to builtin content.
            if (server)
            {
                var source = ClientDirectory(string.IsNullOrWhiteSpace(sourceUrl)
                    ? "https://content.example/downloads/world-content/"
                    : sourceUrl);
                (directory, version) = await ResolveServerContentAsync(source, token);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(sourceUrl))
                {
                    return new WorldContent("builtin");
                }

                var source = ClientDirectory(sourceUrl);
                version = await ReadRemoteVersionAsync(token);
                // The client directory has the form root/version/platform/, for example
                // root/<hash>/Android/ on Android.
                directory = version == "builtin"
                    ? null
                    : new Uri(source, version + "/" + PlatformFolder() + "/");
            }

            // Only the client path can reach this with a null directory, when the endpoint
            // reported "builtin".
            if (directory == null)
            {
                return new WorldContent("builtin");
            }

            // On servers the directory is a file URI from LocalDirectory, so LocalPath below is a
            // path on disk.
            var catalog = new Uri(directory, CATALOG_FILE);
            if (server)
            {
                // Rejects an empty or oversized catalog before Addressables parses it. The
                // download path already caps the catalog at MAX_CATALOG_BYTES, but embedded and
                // cached copies also go through this check.
                var info = new FileInfo(catalog.LocalPath);
                if (!info.Exists || info.Length <= 0 ||
                    info.Length > MAX_CATALOG_BYTES)
                {
                    throw new InvalidDataException(
                        "World content catalog is missing or outside the permitted size.");
                }
            }

            // Clients look for content shipped with the build. If its version equals the remote
            // one, that catalog path is used instead of the remote catalog. A null embedded
            // compares unequal, because version is never null here.
            EmbeddedWorldContent embedded = server
                ? null
                : await EmbeddedWorldContent.ReadAsync(token);
            var catalogLocation = embedded?.Version == version
                ? embedded.CatalogPath
                : catalog.AbsoluteUri;
            // In the editor, clients only pre-download bundles and return an empty WorldContent,
            // without loading any assets.
            var downloadOnly = !server && Application.isEditor;
            var content = new WorldContent(version);
            IResourceLocator locator = null;
            try
            {
                content.UseBundleDirectory(directory, embedded);
                // The catalog handle is retained before awaiting, so Dispose in the catch below
                // also covers a catalog that failed or was cancelled.
                var handle = Addressables.LoadContentCatalogAsync(catalogLocation);
                content.Retain(handle);
                // Clients get load failures wrapped in CatalogLoadException. Cancellation and all
                // server-side failures propagate unchanged.
                try
                {
                    locator = await WaitAsync(handle, token);
                }
                catch (Exception exception) when (
                    exception is not OperationCanceledException && !server)
                {
                    throw new CatalogLoadException(version, exception);
                }

                // The bundle download runs only on clients, and only when progress is wanted or in
                // download-only mode.
                if (!server && (downloadOnly || downloadProgress != null))
                {
                    await DownloadBundlesAsync(locator, downloadProgress, token);
                }

                if (downloadOnly)
                {
                    content.Dispose();
                    return new WorldContent(version);
                }

                // Every key must resolve to exactly one location of the requested type, or
                // ResolveAsset throws.
                var questsPrefab = await LoadAssetAsync<GameObject>(
                    content, locator, "world/quests", token);
                var itemsPrefab = await LoadAssetAsync<GameObject>(
                    content, locator, "world/items", token);
                if (!questsPrefab.TryGetComponent(out QuestDataSource quests) ||
                    !itemsPrefab.TryGetComponent(out ItemData items))
                {
                    throw new InvalidDataException(
                        "World content catalog contains invalid data prefabs.");
                }
                // The quest and item prefabs are stored on content only after their sizes pass the
                // bounds check.
                ValidateCatalogBounds(quests, items);

                content.QuestPrefab = questsPrefab;
                content.ItemPrefab = itemsPrefab;
                var networkPrefabs = await LoadAssetAsync<NetworkPrefabs>(
                    content, locator, "world/network-prefabs", token);
                // The table must be hand-listed: no auto generation and no linked tables. It must
                // hold 1 to MAX_NETWORK_PREFABS entries.
                if (networkPrefabs.autoGenerate ||
                    networkPrefabs.linkedNetworkPrefabs.Count != 0 ||
                    networkPrefabs.prefabs.Count == 0 ||
                    networkPrefabs.prefabs.Count > WorldContent.MAX_NETWORK_PREFABS)
                {
                    throw new InvalidDataException("Invalid world content network prefab table.");
                }

                // Ordinal comparison, so IDs that differ only in case count as different.
                var networkPrefabIds = new HashSet<string>(StringComparer.Ordinal);
                foreach (var prefab in networkPrefabs.prefabs)
                {
                    if (prefab.prefab == null || string.IsNullOrEmpty(prefab.guid) ||
                        !networkPrefabIds.Add(prefab.guid))
                    {
                        throw new InvalidDataException(
                            "World content network prefab IDs must be nonempty and unique.");
                    }
                }
                content.SetNetworkPrefabs(networkPrefabs);

                // Each location asset is awaited one after another in LOCATIONS order.
                for (var index = 0; index < LOCATIONS.Length; index++)
                {
                    var location = LOCATIONS[index];
                    content.SetLocation(location, await LoadAssetAsync<GameObject>(
                        content, locator, WorldContent.LocationAddress(location), token));
                }
                // Only clients load the localization table; servers log the directory they loaded
                // from instead.
                if (!server)
                {
                    content.Lockit = await LoadAssetAsync<WorldContentLockit>(
                        content, locator, "world/lockit", token);
                }
                else
                {
                    Debug.Log("[WorldContent] Loaded server content " + version +
                        " from " + directory.LocalPath);
                }
                return content;
            }
            catch
            {
                // Any failure, including cancellation and the validation errors above, disposes
                // the partly filled content before rethrowing.
                content.Dispose();
                throw;
            }
            finally
            {
                // The locator is needed only to resolve keys. It is removed on success as well, so
                // the loaded content stays reachable only through the handles held by content.
                if (locator != null)
                {
                    Addressables.RemoveResourceLocator(locator);
                }
            }
        }

        /// <summary>
        /// Gathers the asset bundles behind every asset that LoadAsync reads, then downloads them
        /// while reporting progress.
        /// </summary>
        private static async UniTask DownloadBundlesAsync(
            IResourceLocator locator,
            Action<long, long> progress,
            CancellationToken token)
        {
            var bundles = new List<IResourceLocation>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var total = 0L;

            // Takes an asset's dependencies and keeps only asset-bundle locations. The seen set
            // ensures a bundle shared by several assets is counted once.
            void Add(IResourceLocation asset)
            {
                if (!asset.HasDependencies)
                {
                    return;
                }
                foreach (var dependency in asset.Dependencies)
                {
                    if (dependency.Data is AssetBundleRequestOptions &&
                        seen.Add(dependency.InternalId))
                    {
                        var size = ((AssetBundleRequestOptions)dependency.Data)
                            .ComputeSize(dependency, Addressables.ResourceManager);
                        // Bundles that report a size of zero are left out of both the list and the
                        // total.
                        if (size > 0)
                        {
                            total += size;
                            bundles.Add(dependency);
                        }
                    }
                }
            }

            // Same keys and types as LoadAsync, plus the lockit table, so a missing address throws
            // here before any download starts.
            Add(ResolveAsset<GameObject>(locator, "world/quests"));
            Add(ResolveAsset<GameObject>(locator, "world/items"));
            Add(ResolveAsset<NetworkPrefabs>(locator, "world/network-prefabs"));
            Add(ResolveAsset<WorldContentLockit>(locator, "world/lockit"));
            foreach (var location in LOCATIONS)
            {
                Add(ResolveAsset<GameObject>(locator, WorldContent.LocationAddress(location)));
            }
            // With nothing to download, no progress callback is made at all.
            if (bundles.Count == 0)
            {
                return;
            }

            token.ThrowIfCancellationRequested();
            progress?.Invoke(0, total);
            // false keeps the operation alive after completion, so Status and OperationException
            // can still be read; the finally block releases it.
            var handle = Addressables.DownloadDependenciesAsync(bundles, false);
            try
            {
                var reported = 0L;
                while (!handle.IsDone)
                {
                    // Progress is clamped to total and reported only when it grows. Example: total
                    // 500, status 520 reports 500 once, and later polls at 500 report nothing.
                    var downloaded = Math.Min(
                        total, handle.GetDownloadStatus().DownloadedBytes);
                    if (downloaded > reported)
                    {
                        reported = downloaded;
                        progress?.Invoke(downloaded, total);
                    }
                    // Polls every 100 ms with time scale ignored, so a paused game still advances
                    // the polling. Cancelling the token ends the wait with an exception.
                    await UniTask.Delay(100, true, PlayerLoopTiming.Update, token);
                }
                token.ThrowIfCancellationRequested();
                if (handle.Status != AsyncOperationStatus.Succeeded)
                {
                    throw new InvalidDataException(
                        "Addressables world content download failed.",
                        handle.OperationException);
                }
                // A final (total, total) call is made even when the last poll reported less.
                progress?.Invoke(total, total);
            }
            finally
            {
                // Runs on success, failure and cancellation alike.
                Addressables.Release(handle);
            }
        }

        /// <summary>
        /// Throws unless the combined item count and the quest count are each within their
        /// WorldContent maximum and above zero, and each quest and step fits its limits.
        /// </summary>
        public static void ValidateCatalogBounds(QuestDataSource quests, ItemData items)
        {
            // Adds the four set counts and the gold array length. Example: 10 + 5 + 3 + 1 + 2
            // gives 21 items.
            var itemCount = items.item_equipment_set.Count +
                items.item_usable_set.Count + items.item_etc_set.Count +
                items.item_gold.Length + items.item_recipe_set.Count;
            if (itemCount <= 0 || itemCount > WorldContent.MAX_ITEMS ||
                quests.questSetting.Count <= 0 || quests.questSetting.Count > WorldContent.MAX_QUESTS)
            {
                throw new InvalidDataException(
                    "World content quest or item catalog exceeds its allowed bounds.");
            }
            foreach (var quest in quests.questSetting)
            {
                // A null Rewards list passes, because the lifted comparison with null is false.
                // Conditions must be present and non-empty.
                if (quest?.Condition == null || quest.Condition.Count == 0 ||
                    quest.Condition.Count > WorldContent.MAX_QUEST_STEPS || quest.Rewards?.Count > WorldContent.MAX_QUEST_REWARDS)
                {
                    throw new InvalidDataException("Invalid quest size in world content.");
                }
                foreach (var condition in quest.Condition)
                {
                    // Null StepRewards also passes; a step with more than 8 rewards fails.
                    if (condition == null || condition.StepRewards?.Count > 8)
                    {
                        throw new InvalidDataException("Invalid quest step in world content.");
                    }
                }
            }
        }
        /// <summary>
        /// Starts the load and retains its handle in content before awaiting, so a failed or
        /// cancelled load is still released when content is disposed.
        /// </summary>
        private static async UniTask<T> LoadAssetAsync<T>(
            WorldContent content,
            IResourceLocator locator,
            string key,
            CancellationToken token) where T : UnityEngine.Object
        {
            var handle = Addressables.LoadAssetAsync<T>(ResolveAsset<T>(locator, key));
            content.Retain(handle);
            return await WaitAsync(handle, token);
        }

        /// <summary>
        /// A key that is missing, resolves for another type, or resolves to two or more locations
        /// throws InvalidDataException.
        /// </summary>
        private static IResourceLocation ResolveAsset<T>(IResourceLocator locator, string key)
            where T : UnityEngine.Object
        {
            if (!locator.Locate(key, typeof(T), out var locations) || locations.Count != 1)
            {
                throw new InvalidDataException(
                    "World content address '" + key + "' must resolve exactly once.");
            }
            return locations[0];
        }

        /// <summary>
        /// Waits on the player loop rather than a task continuation. A finished handle with a null
        /// result counts as a failure too.
        /// </summary>
        private static async UniTask<T> WaitAsync<T>(
            AsyncOperationHandle<T> handle, CancellationToken token)
        {
            await UniTask.WaitUntil(() => handle.IsDone, PlayerLoopTiming.Update, token);
            if (handle.Status != AsyncOperationStatus.Succeeded || handle.Result == null)
            {
                throw new InvalidDataException(
                    "Addressables world content load failed.",
                    handle.OperationException);
            }
            return handle.Result;
        }
        /// <summary>
        /// Normalizes to an absolute path with exactly one trailing separator, so the Uri works as
        /// a base directory. Example: "/data/pkg//" becomes "/data/pkg/".
        /// </summary>
        private static Uri LocalDirectory(string path)
        {
            return new Uri(Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
        }

        private static Uri ClientDirectory(string url)
        {
            var normalized = url.TrimEnd('/') + "/";
            if (!Uri.TryCreate(normalized, UriKind.Absolute, out var source) ||
                (source.Scheme != Uri.UriSchemeHttps && (!source.IsLoopback ||
                 source.Scheme != Uri.UriSchemeHttp)) ||
                !string.IsNullOrEmpty(source.UserInfo) ||
                !string.IsNullOrEmpty(source.Query) ||
                !string.IsNullOrEmpty(source.Fragment))
            {
                throw new InvalidDataException("World content URL must use HTTPS.");
            }
            return source;
        }
        /// <summary>
        /// Runs on the thread pool for network and disk work and switches to the main thread for
        /// each Debug.Log and before every return. The finally block ensures the caller resumes on
        /// the main thread even after an exception.
        /// </summary>
        private static async UniTask<(Uri directory, string version)> ResolveServerContentAsync(
            Uri source,
            CancellationToken token)
        {
            var imagePath = Path.Combine(
                Application.streamingAssetsPath, SERVER_IMAGE_CONTENT);
            var downloadPath = Path.Combine(
                Application.temporaryCachePath, SERVER_IMAGE_CONTENT);
            await UniTask.SwitchToThreadPool();
            try
            {
                // Redirects are not followed, so a 3xx response fails EnsureSuccessStatusCode in
                // DownloadServerFileAsync.
                using (var http = new HttpClient(new HttpClientHandler
                {
                    AllowAutoRedirect = false
                }))
                using (var manifest = new MemoryStream())
                {
                    // One 64 KiB buffer is shared by the manifest download, the cache check and
                    // every file download, which all run one after another.
                    var copyBuffer = new byte[64 * 1024];
                    using (var deadline = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        // The manifest gets its own deadline on top of the caller's token; the
                        // later file downloads use only the caller's token.
                        deadline.CancelAfter(TimeSpan.FromSeconds(MANIFEST_TIMEOUT_SECONDS));
                        // A new random query value on each start means the manifest is requested
                        // under a URL that no earlier request has used.
                        var releaseManifest = new Uri(
                            source,
                            RELEASE_MANIFEST + "?startup=" + Guid.NewGuid().ToString("N"));
                        await DownloadServerFileAsync(
                            http, releaseManifest, manifest, copyBuffer,
                            MAX_RELEASE_MANIFEST_BYTES, null,
                            deadline.Token).ConfigureAwait(false);
                    }
                    var manifestBytes = manifest.ToArray();
                    using (var sha = SHA256.Create())
                    {
                        // The version is the hex SHA-256 of the exact manifest bytes, so any
                        // change to the manifest yields a new version and a new download folder
                        // name on the server.
                        var version = ToHex(sha.ComputeHash(manifestBytes));
                        // Parsed before the embedded check, so a malformed manifest throws even
                        // when embedded bundles would match.
                        var files = ReadServerFiles(manifestBytes);
                        var embeddedManifest = new FileInfo(
                            Path.Combine(imagePath, RELEASE_MANIFEST));
                        // The file length is compared first, and the embedded copy is hashed only
                        // when the lengths agree.
                        if (embeddedManifest.Exists &&
                            embeddedManifest.Length == manifestBytes.Length)
                        {
                            using (var file = embeddedManifest.OpenRead())
                            {
                                if (ToHex(sha.ComputeHash(file)) == version)
                                {
                                    await UniTask.SwitchToMainThread();
                                    Debug.Log("[WorldContent] Using embedded " +
                                        SERVER_PACKAGE + " bundles for " + version +
                                        ". Download skipped.");
                                    return (LocalDirectory(
                                        Path.Combine(imagePath, SERVER_PACKAGE)), version);
                                }
                            }
                        }
                        // The cache is accepted only if every listed file is present, within its
                        // size limits and matches its hash.
                        var destination = Path.Combine(downloadPath, SERVER_PACKAGE);
                        if (await HasValidServerCacheAsync(
                            destination, files, copyBuffer, token).ConfigureAwait(false))
                        {
                            await UniTask.SwitchToMainThread();
                            Debug.Log("[WorldContent] Using cached " +
                                SERVER_PACKAGE + " bundles for " + version +
                                ". Download skipped.");
                            return (LocalDirectory(destination), version);
                        }

                        // Returns to the main thread just for the log call, then switches back to
                        // the thread pool for the file work.
                        await UniTask.SwitchToMainThread();
                        Debug.Log("[WorldContent] Downloading " + SERVER_PACKAGE +
                            " bundles for " + version +
                            $" ({files.Count} files, local cache missing or invalid).");
                        await UniTask.SwitchToThreadPool();
                        token.ThrowIfCancellationRequested();
                        // The whole download folder is cleared so no files from an earlier version
                        // remain next to the new ones.
                        if (Directory.Exists(downloadPath))
                        {
                            Directory.Delete(downloadPath, true);
                        }
                        Directory.CreateDirectory(destination);
                        try
                        {
                            // Example: with 900 MiB already used, the remaining budget is 124 MiB,
                            // so catalog.bin is capped at 16 MiB and a bundle at 124 MiB.
                            var remainingBytes = MAX_SERVER_PACKAGE_BYTES;
                            foreach (var (relativePath, expectedHash) in files)
                            {
                                token.ThrowIfCancellationRequested();
                                var fileLimit = relativePath == CATALOG_FILE
                                    ? Math.Min(remainingBytes, MAX_CATALOG_BYTES)
                                    : remainingBytes;
                                // File names come from regex group 2, so they are flat names
                                // within destination.
                                using (var file = File.Create(
                                    Path.Combine(destination, relativePath)))
                                {
                                    remainingBytes -= await DownloadServerFileAsync(
                                        http,
                                        new Uri(source,
                                            version + "/" + SERVER_PACKAGE + "/" + relativePath),
                                        file, copyBuffer, fileLimit, expectedHash, token
                                    ).ConfigureAwait(false);
                                }
                            }
                            var directory = LocalDirectory(destination);
                            await UniTask.SwitchToMainThread();
                            Debug.Log("[WorldContent] Downloaded and verified " +
                                SERVER_PACKAGE + " package " + version +
                                $" ({MAX_SERVER_PACKAGE_BYTES - remainingBytes:N0} bytes).");
                            return (directory, version);
                        }
                        catch
                        {
                            // A failed or cancelled download removes the partial folder, so the
                            // next start does not treat it as a cache.
                            Directory.Delete(downloadPath, true);
                            throw;
                        }
                    }
                }
            }
            finally
            {
                await UniTask.SwitchToMainThread();
            }
        }

        /// <summary>
        /// Rehashes each listed file under the same size budget as a download and returns false on
        /// the first mismatch. Files on disk that are not in the manifest are not checked.
        /// </summary>
        private static async Task<bool> HasValidServerCacheAsync(
            string directory,
            Dictionary<string, string> files,
            byte[] buffer,
            CancellationToken token)
        {
            if (!Directory.Exists(directory))
            {
                return false;
            }
            try
            {
                var remainingBytes = MAX_SERVER_PACKAGE_BYTES;
                // One hash object serves all files, because GetHashAndReset clears it after each
                // one.
                using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
                {
                    foreach (var (relativePath, expectedHash) in files)
                    {
                        token.ThrowIfCancellationRequested();
                        var fileLimit = relativePath == CATALOG_FILE
                            ? Math.Min(remainingBytes, MAX_CATALOG_BYTES)
                            : remainingBytes;
                        using (var file = new FileStream(
                            Path.Combine(directory, relativePath),
                            FileMode.Open, FileAccess.Read, FileShare.Read,
                            buffer.Length, true))
                        {
                            // The length is checked before reading, so an empty or oversized file
                            // is rejected without hashing it.
                            var length = file.Length;
                            if (length <= 0 || length > fileLimit)
                            {
                                return false;
                            }
                            var total = 0L;
                            while (true)
                            {
                                var read = await file.ReadAsync(
                                    buffer, 0, buffer.Length, token)
                                    .ConfigureAwait(false);
                                if (read == 0)
                                {
                                    break;
                                }
                                total += read;
                                // Stops if the file grows while being read.
                                if (total > length)
                                {
                                    return false;
                                }
                                sha.AppendData(buffer, 0, read);
                            }
                            // Example: a 1000-byte file whose reads sum to 1000 and whose digest
                            // matches passes, and 1000 bytes come off the budget.
                            if (total != length || ToHex(sha.GetHashAndReset()) != expectedHash)
                            {
                                return false;
                            }
                            remainingBytes -= total;
                        }
                    }
                    return true;
                }
            }
            catch (IOException)
            {
                // An IOException, including a missing file, counts as an invalid cache, so a fresh
                // download follows.
                return false;
            }
        }

        /// <summary>
        /// Maps each package file name to its expected hex hash.
        /// </summary>
        private static Dictionary<string, string> ReadServerFiles(byte[] manifest)
        {
            var files = new Dictionary<string, string>(StringComparer.Ordinal);
            using (var reader = new StringReader(Encoding.ASCII.GetString(manifest)))
            {
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    // Lines without the package prefix, for example entries of other packages, are
                    // skipped. Any line that has the prefix but fails the pattern throws.
                    if (!line.Contains("  " + SERVER_PACKAGE + "/", StringComparison.Ordinal))
                    {
                        continue;
                    }
                    var match = SERVER_FILE.Match(line);
                    // Throws on the first line over the 4098-entry cap, and on a file name listed
                    // twice, even with the same hash.
                    if (!match.Success || files.Count >= MAX_SERVER_FILES ||
                        !files.TryAdd(match.Groups[2].Value, match.Groups[1].Value))
                    {
                        throw new InvalidDataException(
                            "Invalid " + SERVER_PACKAGE +
                            " file entry in the world content manifest.");
                    }
                }
            }
            // Both catalog files and at least one other entry, in practice a bundle, must be
            // present.
            if (files.Count < 3 || !files.ContainsKey(CATALOG_FILE) ||
                !files.ContainsKey("catalog.hash"))
            {
                throw new InvalidDataException(
                    "The current world content manifest is missing the " +
                    SERVER_PACKAGE + " package.");
            }
            return files;
        }

        /// <summary>
        /// Streams a response into destination, counting bytes against limit and optionally hashing
        /// them, and returns the byte count.
        /// </summary>
        private static async Task<long> DownloadServerFileAsync(
            HttpClient http,
            Uri url,
            Stream destination,
            byte[] buffer,
            long limit,
            string expectedHash,
            CancellationToken token)
        {
            using (var response = await http.GetAsync(
                url, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var length = response.Content.Headers.ContentLength;
                // A missing Content-Length gives null, which compares false here; the running
                // total below still enforces the limit.
                if (length > limit)
                {
                    throw new InvalidDataException(
                        "World content file exceeds its size limit: " + url.AbsolutePath);
                }
                using (var source = await response.Content.ReadAsStreamAsync()
                    .ConfigureAwait(false))
                using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
                {
                    var total = 0L;
                    while (true)
                    {
                        var read = await source.ReadAsync(buffer, 0, buffer.Length, token)
                            .ConfigureAwait(false);
                        if (read == 0)
                        {
                            break;
                        }
                        total += read;
                        // Throws as soon as the limit is passed, so at most one buffer beyond the
                        // limit is read and nothing beyond it is written.
                        if (total > limit)
                        {
                            throw new InvalidDataException(
                                "World content file exceeds its size limit: " +
                                url.AbsolutePath);
                        }
                        // The manifest download passes null, because its hash is computed
                        // afterwards to form the version.
                        if (expectedHash != null)
                        {
                            sha.AppendData(buffer, 0, read);
                        }
                        await destination.WriteAsync(buffer, 0, read, token)
                            .ConfigureAwait(false);
                    }
                    // An empty body, a body that differs from a declared Content-Length, or a hash
                    // mismatch all fail.
                    if (total == 0 || (length.HasValue && length.Value != total) ||
                        (expectedHash != null && ToHex(sha.GetHashAndReset()) != expectedHash))
                    {
                        throw new InvalidDataException(
                            "Invalid world content file: " + url.AbsolutePath);
                    }
                    return total;
                }
            }
        }

        /// <summary>
        /// Example: bytes 0xAB 0x01 become "AB-01", then "ab01".
        /// </summary>
        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
        /// <summary>
        /// Clients fetch the current version from an environment override or the default endpoint.
        /// The URL rules match ClientDirectory, except that query strings are allowed here.
        /// </summary>
        private static async UniTask<string> ReadRemoteVersionAsync(CancellationToken token)
        {
            var endpoint = Environment.GetEnvironmentVariable("WOH_CONTENT_VERSION_URL");
            if (!Uri.TryCreate(
                    string.IsNullOrWhiteSpace(endpoint)
                        ? SERVER_VERSION_URL
                        : endpoint,
                    UriKind.Absolute,
                    out var uri) ||
                (uri.Scheme != Uri.UriSchemeHttps &&
                 (!uri.IsLoopback || uri.Scheme != Uri.UriSchemeHttp)) ||
                !string.IsNullOrEmpty(uri.UserInfo) ||
                !string.IsNullOrEmpty(uri.Fragment))
            {
                throw new InvalidDataException(
                    "World content version endpoint must use HTTPS.");
            }
            using (var request = new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET))
            {
                var handler = new VersionDownloadHandler();
                request.downloadHandler = handler;
                request.timeout = MANIFEST_TIMEOUT_SECONDS;
                // With no redirects and a no-cache header, the reply comes from the configured
                // host.
                request.redirectLimit = 0;
                request.SetRequestHeader("Cache-Control", "no-cache");
                await request.SendWebRequest().ToUniTask(
                    cancellationToken: token);
                // A transport or HTTP failure makes the awaited request throw before this line.
                return ParseVersion(handler.text);
            }
        }
        /// <summary>
        /// Surrounding whitespace is removed. Only a value that IsReleaseHash accepts or the
        /// literal "builtin" is returned.
        /// </summary>
        private static string ParseVersion(string text)
        {
            var value = text.Trim();
            if (!WorldContent.IsReleaseHash(value) && value != "builtin")
            {
                throw new InvalidDataException("Invalid world content version.");
            }
            return value;
        }

        /// <summary>
        /// Maps the runtime platform to the platform folder name in the content path; editors use
        /// the same folder as the matching player. Other platforms throw.
        /// </summary>
        private static string PlatformFolder()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: return "Android";
                case RuntimePlatform.IPhonePlayer: return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor: return "StandaloneWindows64";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor: return "StandaloneOSX";
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor: return "StandaloneLinux64";
                default: throw new PlatformNotSupportedException(Application.platform.ToString());
            }
        }
    }

    /// <summary>
    /// Serialized localization table that is loaded as client world content.
    /// </summary>
    public sealed class WorldContentLockit : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public string Key;
            public string English;
            public string Russian;
        }

        /// <summary>
        /// Each Key must be unique, and Russian may be left empty.
        /// </summary>
        public Entry[] Entries = Array.Empty<Entry>();

        /// <summary>
        /// Builds English and Russian key maps and passes both to LocalizationManager.
        /// </summary>
        public void Install()
        {
            // Accepts 1 to 20000 entries.
            if (Entries.Length == 0 || Entries.Length > 20000)
            {
                throw new InvalidOperationException(
                    "World content Lockit is outside the permitted key count.");
            }
            var english = new Dictionary<string, string>(
                Entries.Length, StringComparer.Ordinal);
            var russian = new Dictionary<string, string>(
                Entries.Length, StringComparer.Ordinal);
            // A duplicate or null key makes Dictionary.Add throw, so SetWorldContentTranslations
            // is reached only after every entry has been added.
            foreach (var entry in Entries)
            {
                english.Add(entry.Key, entry.English);
                // An empty Russian text falls back to the English one for that key.
                russian.Add(entry.Key, string.IsNullOrEmpty(entry.Russian)
                    ? entry.English
                    : entry.Russian);
            }
            LocalizationManager.SetWorldContentTranslations(english, russian);
        }
    }
}
