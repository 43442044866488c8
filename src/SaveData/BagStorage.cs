/*
 * Restores bag and warehouse item lists from JSON save data into the injected BagProgress, using
 * defaults when data is null or parses to null.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.EventSystem;
using Newtonsoft.Json;
using SaveData.DataStorage;
using VContainer;
using VContainer.Unity;

namespace SaveData
{
    class BagStorage : DataStorageProvider
    {
        [Inject] public BagProgress BagProgress { get; set; }
        /// <summary>
        /// Forwarding to base keeps the ChangeHeroes subscription that Dispose removes.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        protected override async UniTask RestoreState(object data)
        {
            if (data == null)
            {
                BagProgress.InitializeDefault();
            }
            else
            {
                var loadData = JsonConvert.DeserializeObject<BagProgress>(data.ToString());
                if (loadData == null)
                {
                    BagProgress.InitializeDefault();
                    await UniTask.Yield();
                    return;
                }
                // Lists are cleared and refilled in place so the injected BagProgress keeps its
                // list instances; a list missing from the JSON stays empty.
                BagProgress.bagItem.Clear();
                if (loadData.bagItem != null)
                    BagProgress.bagItem.AddRange(loadData.bagItem);
                BagProgress.warehouseItem.Clear();
                if (loadData.warehouseItem != null)
                    BagProgress.warehouseItem.AddRange(loadData.warehouseItem);
            }

            await UniTask.Yield();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
