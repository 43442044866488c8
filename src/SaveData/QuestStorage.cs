/*
 * Restores quest progress from saved JSON into the injected progress object and yields once before
 * finishing.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using VContainer;

namespace SaveData
{
    using DataStorage;

    internal class QuestStorage : DataStorageProvider
    {
        [Inject] public QuestProgress QuestProgress { get; set; }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override async UniTask RestoreState(object data)
        {
            if (data == null)
                QuestProgress.InitializeDefault();
            else
            {
                var parsed = JsonConvert.DeserializeObject<QuestProgress>(data.ToString());
                // Falls back to defaults when the saved data parses to null or holds no list.
                if (parsed?.QuestProgressData == null)
                {
                    QuestProgress.InitializeDefault();
                }
                else
                {
                    // Clears and refills the list held by the injected object rather than swapping
                    // in the parsed one, so anything holding that list sees the restored entries.
                    QuestProgress.QuestProgressData.Clear();
                    QuestProgress.QuestProgressData.AddRange(parsed.QuestProgressData);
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
