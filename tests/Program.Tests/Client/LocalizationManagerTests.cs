/*
 * Tests the localization manager's lookup order and language switching against lockit packs
 * written to a fresh temp folder. The constructor writes a Russian pack holding one key and an
 * English pack holding two, points UNITY_ASSETS_PATH at the folder, resets the engine loop and
 * data manager, then loads Russian. Three keys cover the cases: a key in both packs, a key only in
 * English, and a key in neither. Dispose restores the previous assets path and reloads English so
 * later tests in the shared "Engine" collection start from the usual language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using NorroVel.DataManager;
using NorroVel.Localizations;
using UnityEngine;
using Xunit;

namespace Program.Tests.Client
{
    // Texts come from the lockit packs in StreamingAssets: world content first, then the current language, then English, then the key's own name.
    [Collection("Engine")]
    public class LocalizationManagerTests : IDisposable
    {
        /// <summary>
        /// Found in the Russian and the English pack, so the Russian text must win.
        /// </summary>
        private const LockitKey InBoth = LockitKey.auth_error_password_min_length;
        /// <summary>
        /// Missing from the Russian pack, so its text can only come from the English fallback.
        /// </summary>
        private const LockitKey EnglishOnly = LockitKey.auth_error_passwords_not_match;
        /// <summary>
        /// In no pack, so lookups end at the key's own name.
        /// </summary>
        private const LockitKey Nowhere = LockitKey.auth_error_email_invalid;

        /// <summary>
        /// A new GUID per test instance gives every test its own pack folder, so packs written by
        /// one test never leak into another.
        /// </summary>
        private readonly string _assets = Path.Combine(Path.GetTempPath(), "woh-ta-assets-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can put the environment back as it was before this class changed it.
        /// </summary>
        private readonly string _previousAssets = Environment.GetEnvironmentVariable("UNITY_ASSETS_PATH");

        public LocalizationManagerTests()
        {
            // Packs must exist before Initialize runs, because loading reads them from the folder
            // named by UNITY_ASSETS_PATH.
            WritePack("ru", (InBoth, "пароль"));
            WritePack("en", (InBoth, "password"), (EnglishOnly, "passwords differ"));
            Environment.SetEnvironmentVariable("UNITY_ASSETS_PATH", _assets);
            // The engine loop and data manager are reset before initializing, so the load does not
            // run on state left by an earlier test.
            EngineLoop.Reset();
            DM.Initialize();
            Assert.True(Await(LocalizationManager.Initialize(LocalizationLanguage.Russian)));
        }

        public void Dispose()
        {
            // World content is static state, so it is cleared here or it would shadow pack texts
            // in later tests.
            LocalizationManager.SetWorldContentTranslations(null, null);
            Environment.SetEnvironmentVariable("UNITY_ASSETS_PATH", _previousAssets);
            EngineLoop.Reset();
            DM.Initialize();
            // Reloads English from the restored path; the temp folder is deleted only after this,
            // so the reload never reads from it.
            Await(LocalizationManager.Initialize(LocalizationLanguage.English));
            Directory.Delete(_assets, true);
        }

        private void WritePack(string language, params (LockitKey key, string text)[] texts)
        {
            // The pack is a protobuf container keyed by the enum's integer value, so a key is
            // found by number and not by name.
            var pack = new LockitLangContainer();
            foreach (var (key, text) in texts)
                pack.LangContainer.Add((int)key, text);
            string folder = Path.Combine(_assets, "StreamingAssets", "Localizations");
            Directory.CreateDirectory(folder);
            // Written to StreamingAssets/Localizations/lockit_<language>.bin, for example
            // lockit_ru.bin for "ru".
            File.WriteAllBytes(Path.Combine(folder, $"lockit_{language}.bin"), pack.ToByteArray());
        }

        /// <summary>
        /// The UniTask completes only as engine frames run, so this pumps frames until it leaves
        /// Pending or 10 seconds pass, sleeping 1 ms between frames.
        /// </summary>
        private static bool Await(UniTask<bool> task)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (task.Status == UniTaskStatus.Pending && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
            return task.GetAwaiter().GetResult();
        }

        [Fact]
        public void A_key_reads_the_current_language_then_english_then_its_own_name()
        {
            Assert.True(LocalizationManager.IsLoaded);
            Assert.Equal(LocalizationLanguage.Russian, LocalizationManager.CurrentLanguage);

            Assert.Equal("пароль", LocalizationManager.TranslateKey(InBoth));
            // The string overload parses the key name and gives the same result as the enum
            // overload.
            Assert.Equal("пароль", LocalizationManager.TranslateKey("auth_error_password_min_length"));
            Assert.Equal("passwords differ", LocalizationManager.TranslateKey(EnglishOnly));
            Assert.Equal("auth_error_email_invalid", LocalizationManager.TranslateKey(Nowhere));
            // With emptyIfNotFound the last fallback gives an empty string in place of the key's
            // name.
            Assert.Equal(string.Empty, LocalizationManager.TranslateKey(Nowhere, emptyIfNotFound: true));
        }

        [Fact]
        public void World_content_of_the_current_language_comes_first_and_english_world_content_before_the_english_pack()
        {
            // The first dictionary serves as English world content and the second as
            // current-language world content; the asserts below fix that order.
            LocalizationManager.SetWorldContentTranslations(
                new Dictionary<string, string> { { InBoth.ToString(), "world password" }, { EnglishOnly.ToString(), "world passwords differ" } },
                new Dictionary<string, string> { { Nowhere.ToString(), "мир почта" } });

            // Nowhere is found only in the current-language world content, which is checked before
            // any pack.
            Assert.Equal("мир почта", LocalizationManager.TranslateKey(Nowhere));
            // The Russian pack wins over the English world content, which also holds this key.
            Assert.Equal("пароль", LocalizationManager.TranslateKey(InBoth));
            // English world content wins over the English pack for a key missing from Russian.
            Assert.Equal("world passwords differ", LocalizationManager.TranslateKey(EnglishOnly));
        }

        [Fact]
        public void Switching_to_a_language_without_a_pack_is_refused_and_keeps_the_current_one()
        {
            Assert.True(Await(LocalizationManager.SetLanguage(LocalizationLanguage.English)));
            Assert.Equal("password", LocalizationManager.TranslateKey(InBoth));

            // No lockit_de.bin was written, so the switch returns false and English stays the
            // current language.
            Assert.False(Await(LocalizationManager.SetLanguage(LocalizationLanguage.German)));
            Assert.Equal(LocalizationLanguage.English, LocalizationManager.CurrentLanguage);
        }
    }
}
