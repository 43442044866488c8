using System;
using Cysharp.Threading.Tasks;
using Game.EventSystem;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace SaveData
{
    /// <summary>
    /// Base for per-feature save providers: Load always restores with null data, so subclasses fall
    /// back to their defaults.
    /// </summary>
    public abstract class DataStorageProvider : IInitializable, IDisposable
    {
        private bool _hasLoadedData;

        [Inject] public GameEventSystem E { get; set; }
        [Inject] public DataStorage.HeroProgress HeroProgress { get; set; }
        public bool IsInit { get; protected set; }
        protected DateTime? LastLoadedDataModified { get; private set; }
        protected DateTime? LastLoadedServerTime { get; private set; }

        public virtual void Initialize()
        {
            E.ChangeHeroes += OnChangeHeroes;
        }

        private void OnChangeHeroes()
        {
        }

        /// <summary>
        /// Resets the loaded flags before restoring, then tells the callback the state is loaded;
        /// the result is always null, as no save time is read.
        /// </summary>
        public virtual async UniTask<DateTime?> Load(Action<DateTime> callback = null)
        {
            _hasLoadedData = false;
            LastLoadedDataModified = null;
            LastLoadedServerTime = null;

            await RestoreState(null);
            _hasLoadedData = true;
            IsInit = true;
            callback?.Invoke(DateTime.Now);

            return null;
        }

        protected abstract UniTask RestoreState(object data);

        /// <summary>
        /// True once Load has restored the state.
        /// </summary>
        public virtual bool IsExist()
        {
            return _hasLoadedData;
        }
        public virtual void Dispose()
        {
            E.ChangeHeroes -= OnChangeHeroes;
        }
    }
}
