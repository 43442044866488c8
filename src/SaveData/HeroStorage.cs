/*
 * Loads the hero roster through the hero profile service and restores it from saved JSON. Load
 * returns at once after initialization, and concurrent callers share one in-flight load. Otherwise
 * it fetches the roster, falling back to a default roster when no service is injected or nothing
 * was loaded. ResetForAccountChange clears the initialized state so the next Load fetches again.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using VContainer;

namespace SaveData
{
    using DataStorage;

    internal class HeroStorage : DataStorageProvider
    {
        private UniTaskCompletionSource<DateTime?> _loadCompletionSource;

        [Inject] public PurrNet.NetworkManager NetworkManager { get; set; }
        [Inject] public IHeroProfileService HeroProfileService { get; set; }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void ResetForAccountChange()
        {
            IsInit = false;
            HeroProgress.InitializeDefault();
            E?.OnChangeHeroes();
        }

        public override async UniTask<DateTime?> Load(Action<DateTime> callback = null)
        {
            if (IsInit && HeroProgress.Heroes != null)
            {
                return DateTime.UtcNow;
            }

            // Later callers await the same result or exception. The field is cleared in finally so
            // that a failed load can be retried.
            if (_loadCompletionSource != null)
            {
                return await _loadCompletionSource.Task;
            }

            _loadCompletionSource = new UniTaskCompletionSource<DateTime?>();

            try
            {
                var loaded = await LoadRosterFromAuthAsync(callback);
                _loadCompletionSource.TrySetResult(loaded);
                return loaded;
            }
            catch (Exception ex)
            {
                _loadCompletionSource.TrySetException(ex);
                throw;
            }
            finally
            {
                _loadCompletionSource = null;
            }
        }

        private async UniTask<DateTime?> LoadRosterFromAuthAsync(Action<DateTime> callback)
        {
            if (HeroProfileService == null)
            {
                HeroProgress.InitializeDefault();
                IsInit = true;
                return null;
            }

            var rosterLoaded = await HeroProfileService.LoadRosterAsync();
            // A failed fetch keeps any roster already in memory and builds a default one only when
            // Heroes is null.
            if (!rosterLoaded && HeroProgress.Heroes == null)
            {
                HeroProgress.InitializeDefault();
            }

            IsInit = true;

            // The returned time and the callback appear only when the fetch succeeded; otherwise
            // null is returned.
            DateTime? loaded = rosterLoaded ? DateTime.UtcNow : (DateTime?)null;
            if (loaded.HasValue)
            {
                callback?.Invoke(loaded.Value);
            }

            return loaded;
        }

        protected override async UniTask RestoreState(object data)
        {
            if (data == null)
                HeroProgress.InitializeDefault();
            else
            {
                var parsed = JsonConvert.DeserializeObject<HeroProgress>(data.ToString());
                // Only the Heroes list is taken from the saved object, and a missing one becomes
                // an empty list.
                HeroProgress.Heroes = parsed?.Heroes ?? new System.Collections.Generic.List<Hero>();
            }

            await UniTask.Yield();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
