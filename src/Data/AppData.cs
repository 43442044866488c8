/*
 * Holds app-wide settings stored through prefs wrappers and PlayerPrefs, and sets up the shared
 * instance. Initialize runs the base setup, builds and initializes Paths from the save path and
 * file paths, publishes the instance, and then starts a coroutine. One frame later, that coroutine
 * hooks the remote-config and new-session callbacks and only then marks the data as initialized.
 * The language, volume and sensitivity values are static and are read from storage on each access.
 * Their setters write through at once, and the slider setters also raise OnChangeSettings so
 * listeners can read the new values.
 */
using PurrNet.Packing;
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Script.RemoteConfig;
using Cysharp.Threading.Tasks;
using Game.Bag;
using NorroVel.DataManager;
using NorroVel.Localizations;
using LunarConsolePlugin;
using NorroVel.RemoteConfig;
using NorroVel.Session;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;
using VContainer.Unity;
using Server.LoadTesting;

namespace Data
{
    public class AppData : AppDataBase<ScriptablePaths>, IInitializable, IPurrEquatable<AppData>
    {
        /// <summary>
        /// Assigned inside Initialize before the deferred setup runs, so it can be non-null while
        /// IsInitialized is still false.
        /// </summary>
        public static AppData Instance;
        
        public Paths Paths;

        public static Action OnChangeSettings;
		
        /// <summary>
        /// Set to true only at the end of InitializeAsync, after the remote-config and session
        /// callbacks are subscribed.
        /// </summary>
        private static bool _initAppData = false; //запущен ли AppData
		
        /// <summary>
        /// Returns if the AppData is initialized
        /// </summary>
        public static bool IsInitialized => _initAppData;

        protected override ScriptablePaths GetScriptablePaths()
        {
            // Loads the ScriptablePaths asset stored as Configs/ScriptablePaths inside a Resources
            // folder.
            return Resources.Load<ScriptablePaths>($"{Path.Combine("Configs", "ScriptablePaths")}");
        }

        /// <summary>
        /// Override the initialize method for custom initialization
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            
            // Paths is created and initialized before Instance is assigned, so code that reaches
            // Instance always finds usable paths.
            Paths = new Paths(SavesPath, _filePaths);
            Paths.InitializePaths();
            
            Instance = this;
            // The rest of the setup runs as a coroutine, so Initialize returns before
            // IsInitialized becomes true.
            CoroutineManager.StartCoroutineStatic(InitializeAsync());
        }
        
        protected System.Collections.IEnumerator InitializeAsync()
        {
            // Waits one frame before touching remote config or sessions.
            yield return null;

            // Dedicated server runs skip remote config entirely, but they still subscribe to new
            // sessions below.
            if (!IsDedicatedServerRuntime())
            {
                // Called once with the current state so values that are already fetched get
                // applied; the event subscription below only covers a fetch that has not finished
                // yet.
                OnRemoteValuesUpdate(RemoteConfigManager<global::Assets.Script.RemoteConfig.RemoteKey>.FetchedAndActivated);
                if (!RemoteConfigManager<global::Assets.Script.RemoteConfig.RemoteKey>.FetchedAndActivated)
                    RemoteConfigManager<global::Assets.Script.RemoteConfig.RemoteKey>.OnFetchComplete += OnRemoteValuesUpdate;
            }

            SessionManager.OnNewSession += OnContentUpdateBySession;
            _initAppData = true;
        }

        /// <summary>
        /// True only for a player build running in batch mode that was not started as a load-test
        /// client; editor play and batch-mode load-test clients count as non-server.
        /// </summary>
        private static bool IsDedicatedServerRuntime()
        {
            return !Application.isEditor
                   && Application.isBatchMode
                   && !ServerLoadTestClientBootstrap.IsRequested();
        }

        private void OnRemoteValuesUpdate(bool fetchedAndActivated)
        {
            
        }

        private void OnContentUpdateBySession()
        {
            
        }
        
        #region Appdata
        
        public static readonly List<LocalizationLanguage> SupportLanguages = new List<LocalizationLanguage>()
        {
            NorroVel.Localizations.LocalizationLanguage.English, 
            NorroVel.Localizations.LocalizationLanguage.Russian
        };
        /// <summary>
        /// The language is stored as an int under the "language" key; while IsNew is set, the
        /// getter ignores the stored value.
        /// </summary>
        static ComplexPrefsInt _currentLanguage = new ComplexPrefsInt("language", 10);
        public static LocalizationLanguage CurrentLanguage
        {
            get
            {
                // Before any choice is saved, the system language is used if it is supported,
                // otherwise the default; nothing is written here. Example: a German system
                // language yields LocalizationManager.DefaultLanguage, because only English and
                // Russian are listed.
                if (_currentLanguage.IsNew)
                {
                    var systemLanguage = LocalizationManager.GetSystemLanguageNative();
                    if (!SupportLanguages.Contains(systemLanguage))
                        return LocalizationManager.DefaultLanguage;
                    
                    return systemLanguage;
                }           
                var local = (LocalizationLanguage)_currentLanguage.GetValue();
                // A stored value that is not in SupportLanguages falls back to the default instead
                // of being returned.
                if (!SupportLanguages.Contains(local))
                    return LocalizationManager.DefaultLanguage;  
                return local;
            }
            set
            {
                // Fire-and-forget: the value is stored synchronously before the first await, so
                // the getter reflects it at once, even before the localization switch finishes.
                SetCurrentLanguage(value).Forget();
            }
        }
   
        public static async UniTask SetCurrentLanguage(LocalizationLanguage language)
        {
            // An unsupported language is ignored silently; nothing is saved and the localization
            // is not changed.
            if (!SupportLanguages.Contains(language))
                return;

            _currentLanguage.Set((int)language, true);
            await LocalizationManager.SetLanguage(language);
        }
   
        // Analytics identifier
        public static readonly ComplexPrefsString AnalyticsUserId = new ComplexPrefsString("uid", "");

        // data save on exit
        public static DateTime LastDataTimeSaveData
        {
            // Returns DateTime.MinValue when nothing has been saved yet.
            get => PlayerPrefsExtensions.GetDate("last_data_time_save", DateTime.MinValue);
            set
            {
                PlayerPrefsExtensions.SetDate("last_data_time_save", value);
                // Flushes PlayerPrefs right away so the timestamp survives an abrupt exit.
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Each slider returns 1 when no value is stored.
        /// </summary>
        private static readonly ComplexPrefsFloat _soundSlider = new ComplexPrefsFloat("soundSlider", 1f);
        private static readonly ComplexPrefsFloat _musicSlider = new ComplexPrefsFloat("musicSlider", 1f);
        private static readonly ComplexPrefsFloat _sensitivitySlider = new ComplexPrefsFloat("sensitivitySlider", 1f);

        public static float SoundSlider
        {
            get => _soundSlider.GetValue();
            set
            {
                // Stores the value first and then notifies, so OnChangeSettings handlers read the
                // new value.
                _soundSlider.Set(value, true);

                OnChangeSettings?.Invoke();
            }
        }

        public static float MusicSlider
        {
            get => _musicSlider.GetValue();
            set
            {
                _musicSlider.Set(value, true);
                OnChangeSettings?.Invoke();
            }
        }

        public static float SensitivitySlider
        {
            get => _sensitivitySlider.GetValue();
            set
            {
                _sensitivitySlider.Set(value, true);
                OnChangeSettings?.Invoke();
            }
        }
        
        #endregion
        

        public bool PurrEquals(AppData other)
        {
            // Equal only when both the AppDataBase state and Paths match; the static settings and
            // events are not compared.
            if (!PurrEquality<AppDataBase<ScriptablePaths>>.Equals(this, other)
                || !PurrEquality<Paths>.Equals(other.Paths, Paths))
                return false;

            return true;
        }
    }
}
