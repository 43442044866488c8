/*
 * Restores equipped slot contents from JSON save data into the injected SlotProgress, falling back
 * to defaults when data is null or when the parsed object or its slot list is null.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Slot;
using Game.EventSystem;
using Newtonsoft.Json;
using SaveData.DataStorage;
using VContainer;
using VContainer.Unity;

namespace SaveData
{
    class EquipmentStorage : DataStorageProvider
    {
        [Inject] public SlotProgress SlotProgress { get; set; }
        public override void Initialize()
        {
            base.Initialize();
        }

        protected override async UniTask RestoreState(object data)
        {
            if (data == null)
            {
                SlotProgress.InitializeDefault();
            }
            else
            {
                var loadData = JsonConvert.DeserializeObject<SlotProgress>(data.ToString());
                if (loadData?.slotEquipment == null)
                {
                    SlotProgress.InitializeDefault();
                }
                else
                {
                    // The list is cleared and refilled in place so holders of
                    // SlotProgress.slotEquipment keep seeing the same list instance.
                    SlotProgress.slotEquipment.Clear();
                    SlotProgress.slotEquipment.AddRange(loadData.slotEquipment);
                }
            }

            await UniTask.Yield();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
