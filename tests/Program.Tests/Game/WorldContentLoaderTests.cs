/*
 * Loads the world content through WorldContentLoader, for the server and for the client, from a
 * per-test copy of the repository's Assets/WorldContent package. A LocalAuthServer serves that
 * copy under /content/. The constructor points the content URL, temporary path and persistent data
 * path into a fresh temp folder, and Dispose restores them and deletes it. The tests check what a
 * loaded release contains, how the download is verified and cached, progress reporting, and a
 * network handshake in which a client with a different content version is denied before the
 * session step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Script.Environment;
using Authentication;
using Game.Content;
using Game.Locations;
using Game.Quest;
using Menu;
using NorroVel.Localizations;
using Player.Controller;
using Program.Tests.Authentication;
using PurrNet;
using UnityEngine;
using Xunit;

namespace Program.Tests.Game
{
    // The world comes from the released content package (Assets/WorldContent), fetched from a content server on 127.0.0.1,
    // checked by hash and loaded through the Addressables catalog; a client must hold the same release to be let in.
    [Collection("Engine")]
    public class WorldContentLoaderTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance holds the package copy, the temporary cache and the
        /// persistent data; Dispose deletes it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "woh-ta-content-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The previous environment values are kept so Dispose can put them back for later tests.
        /// </summary>
        private readonly string _previousTemp = Environment.GetEnvironmentVariable("TMPDIR");
        private readonly string _previousPrefsFolder = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        private readonly string _package;
        private readonly string _release;
        private readonly LocalAuthServer _server;

        public WorldContentLoaderTests()
        {
            _package = Path.Combine(_folder, "package");
            // Works on a copy, so a test can tamper with a bundle without touching the
            // repository's package.
            CopyFolder(Path.Combine(RepoAssets(), "WorldContent"), _package);
            // content-version names the release, which is also the subfolder holding the bundles
            // and the Version a load must report.
            _release = File.ReadAllText(Path.Combine(_package, "content-version")).Trim();
            // The server keeps its verified copy under the temporary cache path; a fresh one per test.
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(_folder, "tmp"));
            Directory.CreateDirectory(Path.Combine(_folder, "tmp"));
            // The persistent data path also goes into the per-test folder, so anything saved
            // during a test is removed with it.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(_folder, "prefs"));
            _server = new LocalAuthServer(request =>
            {
                // Strips BasePath plus "/content/" from the request path and serves the rest as a
                // relative file in the package. For example, BasePath followed by
                // "/content/content-version" serves package/content-version. A missing file
                // returns 404 with an empty body.
                var file = Path.Combine(_package, request.Path.Substring(LocalAuthServer.BasePath.Length + "/content/".Length));
                return File.Exists(file) ? (200, File.ReadAllText(file)) : (404, "");
            });
            // The content URL is WOH_AUTH_API_URL plus "/content/", matching the prefix the
            // handler strips, so every content request reaches this server.
            Environment.SetEnvironmentVariable("WOH_CONTENT_URL", Environment.GetEnvironmentVariable("WOH_AUTH_API_URL") + "/content/");
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // Clears translations a client test may have installed. The server is disposed before
            // the folder is deleted.
            LocalizationManager.SetWorldContentTranslations(null, null);
            EngineLoop.Reset();
            _server.Dispose();
            Environment.SetEnvironmentVariable("WOH_CONTENT_URL", null);
            Environment.SetEnvironmentVariable("WOH_CONTENT_VERSION_URL", null);
            Environment.SetEnvironmentVariable("TMPDIR", _previousTemp);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _previousPrefsFolder);
            Directory.Delete(_folder, true);
        }

        private static string RepoAssets()
        {
            // Walks up from the test binary's folder until it finds one containing
            // Assets/WorldContent.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "Assets", "WorldContent")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "Assets");
        }

        private static void CopyFolder(string from, string to)
        {
            // Copies every file in all subfolders, keeping its relative path and creating target
            // folders as needed.
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// server selects the server or the client build. progress receives (done, total) byte
        /// counts. The result is awaited synchronously.
        /// </summary>
        private static WorldContent Load(bool server, Action<long, long> progress = null) =>
            LocalAuthServer.Await(WorldContentLoader.LoadAsync(server, null, CancellationToken.None, progress));

        [Fact]
        public void The_server_loads_the_release_the_manifest_names_with_every_address()
        {
            using var content = Load(server: true);

            Assert.Equal(_release, content.Version);
            Assert.Equal(2, content.QuestPrefab.GetComponent<QuestDataSource>().questSetting.Count);
            var items = content.ItemPrefab.GetComponent<ItemData>();
            // Exactly one gold entry with item id 4001 must exist.
            Assert.NotNull(items.item_gold.Single(i => i.item_ID == 4001 && i.gold));
            Assert.Contains(items.item_recipe_set, i => i.recipeType != global::Game.Slot.Enum.RecipeType.None);
            Assert.NotEmpty(content.NetworkPrefabs.prefabs);
            // Every network prefab entry must have resolved to an actual prefab.
            Assert.All(content.NetworkPrefabs.prefabs, p => Assert.NotNull(p.prefab));
            // Every teleport point lies in the location the game maps it to.
            foreach (TeleportType point in Enum.GetValues(typeof(TeleportType)))
                if (point != TeleportType.None)
                    Assert.True(content.TryGetLocation(TeleportManager.GetCurrentLocationType(point), out var location) &&
                                location.GetComponent<EnviromentManager>().TeleportPosition(point) != null, point.ToString());
            // Only a client load brings a lockit; the server load has none.
            Assert.Null(content.Lockit);
            // A location refers to the network prefabs of another bundle: the very heroes the network spawns, one a class.
            content.TryGetLocation(LocationsType.TalkingIsland, out var island);
            var heroes = island.GetComponentInChildren<SpawnPointHero>(true).HeroObject;
            Assert.Equal(5, heroes.Count);
            // ResolveHero returns the very same instance, showing that the location's hero
            // references are the network prefabs themselves.
            Assert.All(heroes, hero => Assert.Same(hero, content.ResolveHero(hero)));
            // Each crafter offers only items with a recipe: the server refuses any other as unknown.
            var crafted = island.GetComponentsInChildren<global::Game.Craft.CraftItemList>(true).SelectMany(list => list.itemID).ToList();
            Assert.Contains(3001, crafted);
            // Each crafted id must be craftable with at least one required item.
            Assert.All(crafted, id => Assert.True(items.Get_Item(id) is { canBeCrafted: true, requiredItems.Count: > 0 }, id.ToString()));
            // The verified copy is what was loaded: a second start uses it without downloading again.
            var cached = Path.Combine(Application.temporaryCachePath, "WorldContentServer", "LinuxServer");
            // The cached folder holds as many files as release.sha256 lists under LinuxServer/, so
            // every hashed server file was kept.
            Assert.Equal(File.ReadAllLines(Path.Combine(_package, "release.sha256")).Count(l => l.Contains("  LinuxServer/")), Directory.GetFiles(cached).Length);
            int requests = _server.Requests.Count;
            using (var again = Load(server: true))
                Assert.Equal(_release, again.Version);
            // The second load makes exactly one more request and downloads no bundle again.
            Assert.Equal(requests + 1, _server.Requests.Count);
        }

        [Fact]
        public void A_bundle_that_does_not_match_its_hash_is_refused_and_its_download_dropped()
        {
            var bundle = Directory.GetFiles(Path.Combine(_package, _release, "LinuxServer"), "*.bundle").First();
            // Appending a single space changes the file, so its hash no longer matches the release
            // list.
            File.AppendAllText(bundle, " ");

            var error = Assert.Throws<InvalidDataException>(() => Load(server: true));

            Assert.Contains(Path.GetFileName(bundle), error.Message);
            // The whole WorldContentServer cache folder is gone, so a refused download leaves no
            // partial copy.
            Assert.False(Directory.Exists(Path.Combine(Application.temporaryCachePath, "WorldContentServer")));
        }

        [Fact]
        public void A_client_loads_the_same_release_over_http_with_its_lockit_and_download_progress()
        {
            // The client learns the release version from this URL, which lies under the same
            // content prefix.
            Environment.SetEnvironmentVariable("WOH_CONTENT_VERSION_URL", Environment.GetEnvironmentVariable("WOH_CONTENT_URL") + "content-version");
            var progress = new List<(long done, long total)>();

            using var content = Load(server: false, (done, total) => progress.Add((done, total)));

            Assert.Equal(_release, content.Version);
            content.Lockit.Install();
            Assert.Equal("Trader Lia", LocalizationManager.TranslateKey("npc_1_name"));
            Assert.True(content.TryGetLocation(LocationsType.GludinDandeon, out _));
            // Progress starts at zero and its last report equals the total.
            Assert.Equal(0, progress[0].done);
            Assert.Equal(progress[0].total, progress[^1].done);
            // The total is the summed size of the client's StandaloneLinux64 bundles.
            Assert.Equal(Directory.GetFiles(Path.Combine(_package, _release, "StandaloneLinux64"), "*.bundle").Sum(f => new FileInfo(f).Length), progress[0].total);
        }

        // What the server logs once it looks at the session token, the step after the content check.
        private static bool SessionStep(string log) => log.Contains("stage=purr_auth result=") || log.Contains("stage=purr_auth.validate");

        // Frames until the condition holds, in real time, as a session lookup may answer from another thread.
        private static void RunUntil(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Stops after 20 seconds without failing; the assertions that follow report the
            // outcome.
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void A_client_holding_another_content_release_is_turned_away_by_the_content_check()
        {
            var logs = new List<string>();
            // Collects log messages so the test can tell whether the session step was reached.
            Application.logMessageReceived += (message, _, _) => logs.Add(message);
            using var content = Load(server: true);
            var server = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            server.gameObject.AddComponent<PurrNetSessionAuthenticator>();
            // The server's network gets the loaded release.
            content.ConfigureNetwork(server);
            server.StartServer();
            var denials = new List<bool>();
            PurrNetSessionAuthenticator.OnClientAuthenticationDenied += denials.Add;
            try
            {
                // A signed-in client with a hero and the right build, but another release of the content.
                new AuthSessionStore().Save("tok-1");
                var client = new GameObject("Client").AddComponent<NetworkManager>();
                var auth = client.gameObject.AddComponent<PurrNetSessionAuthenticator>();
                // Starts a hero session for hero id 7 on the client.
                auth.BeginClientHeroSession(7);
                // Gives the client a WorldContent built only from another version string, so its
                // release differs from the server's.
                new WorldContent(new string('0', 63) + "1").ConfigureNetwork(client);
                client.StartClient();
                RunUntil(() => denials.Count > 0 || client.isClient);

                // A single denial is reported, with false as its argument, and no player was
                // admitted.
                Assert.Equal(new[] { false }, denials);
                Assert.False(client.isClient);
                Assert.Empty(server.players);
                // Turned away before the session step, which the same client would reach with the server's release.
                Assert.DoesNotContain(logs, SessionStep);
                // The same client, now configured with the server's release, passes the content
                // check and reaches the session step.
                content.ConfigureNetwork(client);
                client.StartClient();
                RunUntil(() => denials.Count > 1 || client.isClient);
                Assert.Contains(logs, SessionStep);
            }
            finally
            {
                // The denial event is static and the session store persists, so both are undone
                // for the tests that follow.
                PurrNetSessionAuthenticator.OnClientAuthenticationDenied -= denials.Add;
                new AuthSessionStore().Clear();
            }
        }
    }
}
