/*
 * Restores the per-hero action bar layout from PlayerPrefs JSON into the injected
 * ActionBarProgress, falling back to defaults, and writes it back on request. RestoreState records
 * which hero it loaded, and SaveLocal writes only once that id is positive, always under the key
 * of the hero captured at restore time rather than whichever hero is current later.
 */
using Cysharp.Threading.Tasks;
using Game.EventSystem;
using Newtonsoft.Json;
using SaveData.DataStorage;
using UnityEngine;
using VContainer;

namespace SaveData
{
    public sealed class ActionBarStorage : DataStorageProvider
    {
        private const string LOCAL_LAYOUT_KEY_PREFIX = "woh_action_bar_hero_";
        [Inject] public ActionBarProgress ActionBarProgress { get; set; }
        public bool HasLocalLayout { get; private set; }
        /// <summary>
        /// Hero id captured at restore; 0 when there is no current hero, which makes SaveLocal
        /// return without writing.
        /// </summary>
        private int _loadedHeroId;

        protected override async UniTask RestoreState(object data)
        {
            HasLocalLayout = false;
            ActionBarProgress localProgress = null;
            _loadedHeroId = HeroProgress?.GetCurrent()?.id ?? 0;
            if (_loadedHeroId > 0 && PlayerPrefs.HasKey(LOCAL_LAYOUT_KEY_PREFIX + _loadedHeroId))
            {
                try
                {
                    // A key for hero 42 reads LOCAL_LAYOUT_KEY_PREFIX + 42; a stored JSON null
                    // literal yields null here, leaving HasLocalLayout false and falling through
                    // to defaults.
                    localProgress = JsonConvert.DeserializeObject<ActionBarProgress>(PlayerPrefs.GetString(LOCAL_LAYOUT_KEY_PREFIX + _loadedHeroId));
                    HasLocalLayout = localProgress != null;
                }
                catch (JsonException)
                {
                    // Ignore corrupted local layout.
                }
            }

            if (localProgress == null)
            {
                ActionBarProgress.InitializeDefault();
            }
            else
            {
                // Fields are copied onto the injected instance instead of replacing it, so other
                // holders of ActionBarProgress see the restored layout.
                ActionBarProgress.activePageIndex = localProgress.activePageIndex;
                ActionBarProgress.revision = localProgress.revision;
                ActionBarProgress.pages = localProgress.pages;
                ActionBarProgress.skillDelay = localProgress.skillDelay;
                ActionBarProgress.EnsureStructure(3, 7);
            }

            // Hot-bar listeners are notified only after one frame yield.
            await UniTask.Yield();
            E?.OnSkillHotBarChanged();
        }

        public void SaveLocal()
        {
            if (_loadedHeroId <= 0 || ActionBarProgress == null)
            {
                return;
            }

            PlayerPrefs.SetString(LOCAL_LAYOUT_KEY_PREFIX + _loadedHeroId, JsonConvert.SerializeObject(ActionBarProgress));
            PlayerPrefs.Save();
            HasLocalLayout = true;
        }
        public void MarkLocalLayoutChanged()
        {
            HasLocalLayout = true;
        }
    }
}
