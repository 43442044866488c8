/*
 * Finds world-content bundles shipped under the streaming assets folder, using a manifest whose
 * first line is a release hash and whose remaining lines are bundle file names. ReadAsync
 * downloads the manifest with UnityWebRequest when the path is a jar: URI and reads it from disk
 * otherwise. Any missing, oversized or malformed manifest yields null rather than an exception.
 * The instance then answers FindBundle only for names listed in the manifest, inside a
 * subdirectory named after the version.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Game.Content
{
    internal sealed class EmbeddedWorldContent
    {
        /// <summary>
        /// Byte cap on the manifest, checked before reading from disk and after downloading from a
        /// jar: path.
        /// </summary>
        private const int MAX_MANIFEST_BYTES = 196608;

        /// <summary>
        /// A bundle line must be exactly 32 lowercase hex characters followed by ".bundle", with no
        /// whitespace around it.
        /// </summary>
        private static readonly Regex BUNDLE_NAME = new(@"\A[0-9a-f]{32}\.bundle\z");

        private readonly string _directory;
        private readonly System.Collections.Generic.HashSet<string> _bundles;

        public string Version { get; }
        public string CatalogPath => ToRequestPath(_directory + "/catalog.bin");

        private EmbeddedWorldContent(string version, string directory, System.Collections.Generic.HashSet<string> bundles)
        {
            Version = version;
            _directory = directory;
            _bundles = bundles;
        }

        /// <summary>
        /// Names not in the manifest give null; File.Exists is skipped for jar: paths, so those are
        /// returned without an existence check.
        /// </summary>
        public string FindBundle(string name)
        {
            if (!_bundles.Contains(name))
            {
                return null;
            }

            string path = _directory + "/" + name;
            return path.StartsWith("jar:", StringComparison.Ordinal) || File.Exists(path) ? path : null;
        }

        public static async UniTask<EmbeddedWorldContent> ReadAsync(CancellationToken token)
        {
            string root = Application.streamingAssetsPath.TrimEnd('/') + "/WorldContentSeed";
            string manifestPath = root + "/manifest.txt";
            string manifest;
            if (manifestPath.StartsWith("jar:", StringComparison.Ordinal))
            {
                using var request = UnityWebRequest.Get(manifestPath);
                request.timeout = 5;
                try
                {
                    // A failed or timed-out request arrives as UnityWebRequestException and counts
                    // as no embedded content; cancellation is not caught and propagates to the
                    // caller.
                    await request.SendWebRequest().ToUniTask(cancellationToken: token);
                }
                catch (UnityWebRequestException)
                {
                    return null;
                }
                // For jar: paths the size can only be checked after the whole body has been
                // downloaded.
                if (request.downloadedBytes > MAX_MANIFEST_BYTES)
                {
                    return null;
                }
                manifest = request.downloadHandler.text;
            }
            else
            {
                var info = new FileInfo(manifestPath);
                if (!info.Exists || info.Length > MAX_MANIFEST_BYTES)
                {
                    return null;
                }
                manifest = File.ReadAllText(manifestPath);
            }

            using var reader = new StringReader(manifest);
            // An empty manifest gives a null first line, which fails the release-hash check.
            string version = reader.ReadLine();
            if (!WorldContent.IsReleaseHash(version))
            {
                return null;
            }

            var bundles = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
            string name;
            while ((name = reader.ReadLine()) != null)
            {
                // One malformed or repeated name rejects the whole manifest, not just that line.
                if (!BUNDLE_NAME.IsMatch(name) || !bundles.Add(name))
                {
                    return null;
                }
            }
            // A manifest with a version but no bundle lines counts as absent.
            return bundles.Count == 0 ? null : new EmbeddedWorldContent(version, root + "/" + version, bundles);
        }

        private static string ToRequestPath(string path)
        {
            // Non-jar paths are made absolute and turned into file URIs, so the catalog path can
            // be used as a URI.
            return path.StartsWith("jar:", StringComparison.Ordinal) ? path : new Uri(Path.GetFullPath(path)).AbsoluteUri;
        }
    }
}
