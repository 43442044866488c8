/*
 * Restores active status effects from JSON save data and ages them by the time spent offline.
 * RestoreState settles the reference save time first, then ApplyOfflineBuffTime subtracts the
 * seconds between it and the last loaded server time from each effect and drops those that run
 * out.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.EventSystem;
using Game.StatusEffects;
using Newtonsoft.Json;
using SaveData.DataStorage;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace SaveData
{
    class BuffStorage : DataStorageProvider
    {
        [Inject] public BuffProgress BuffProgress { get; set; }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override async UniTask RestoreState(object data)
        {
            if (data == null)
            {
                BuffProgress.InitializeDefault();
            }
            else
            {
                var loadData = JsonConvert.DeserializeObject<BuffProgress>(data.ToString());
                if (loadData == null)
                {
                    BuffProgress.InitializeDefault();
                    return;
                }

                BuffProgress.lastSaveTime = ResolveLastSaveTime(loadData);
                BuffProgress.playerStatusEffects = loadData.playerStatusEffects ?? new System.Collections.Generic.List<StatusEffectProgress>();
                ApplyOfflineBuffTime();
            }
            await UniTask.Yield();
        }

        /// <summary>
        /// Prefers the saved Unix-seconds time, then the loaded data's modification time, then 0,
        /// which later turns off offline aging.
        /// </summary>
        private double ResolveLastSaveTime(BuffProgress data)
        {
            if (data.lastSaveTime > 0d)
            {
                return data.lastSaveTime;
            }

            if (!LastLoadedDataModified.HasValue)
            {
                return 0d;
            }

            return new DateTimeOffset(LastLoadedDataModified.Value.ToUniversalTime()).ToUnixTimeSeconds();
        }

        private void ApplyOfflineBuffTime()
        {
            if (BuffProgress.lastSaveTime <= 0d || !LastLoadedServerTime.HasValue)
            {
                return;
            }

            long nowUnixSeconds = new DateTimeOffset(LastLoadedServerTime.Value.ToUniversalTime()).ToUnixTimeSeconds();
            // For example, a save at 1000 and server time 1090 give 90 seconds: an effect with 120
            // left keeps 30, one with 60 is removed.
            var elapsedSeconds = (float)(nowUnixSeconds - BuffProgress.lastSaveTime);
            // A server time at or before the save time leaves effects and lastSaveTime unchanged.
            if (elapsedSeconds <= 0f)
            {
                return;
            }

            if (BuffProgress.playerStatusEffects != null)
            {
                // Walking backwards keeps RemoveAt from skipping the next element.
                for (int i = BuffProgress.playerStatusEffects.Count - 1; i >= 0; i--)
                {
                    StatusEffectProgress effect = BuffProgress.playerStatusEffects[i];
                    if (effect == null)
                    {
                        BuffProgress.playerStatusEffects.RemoveAt(i);
                        continue;
                    }

                    effect.remainingDuration -= elapsedSeconds;
                    // The negated test also removes effects whose duration is NaN.
                    if (!(effect.remainingDuration > 0f))
                    {
                        BuffProgress.playerStatusEffects.RemoveAt(i);
                    }
                }
            }

            // Moving the save time to now keeps the same gap from being subtracted again later.
            BuffProgress.lastSaveTime = nowUnixSeconds;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
