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
        /// Resets the loaded flags before restoring; the callback is never called and the result is
        /// always null.
        /// </summary>
        public virtual async UniTask<DateTime?> Load(Action<DateTime> callback = null)
        {
            _hasLoadedData = false;
            LastLoadedDataModified = null;
            LastLoadedServerTime = null;

            await RestoreState(null);
            IsInit = true;

            return null;
        }

        protected abstract UniTask RestoreState(object data);

        /// <summary>
        /// Stays false after Load, because nothing sets the flag true.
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
