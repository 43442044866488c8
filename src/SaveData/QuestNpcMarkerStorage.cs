/*
 * Restores the seen NPC contacts from saved JSON into the injected progress object, resetting to
 * defaults when there is no data.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using VContainer;

namespace SaveData
{
    using DataStorage;

    internal class QuestNpcMarkerStorage : DataStorageProvider
    {
        [Inject] public QuestNpcMarkerProgress QuestNpcMarkerProgress { get; set; }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override async UniTask RestoreState(object data)
        {
            if (data == null)
                QuestNpcMarkerProgress.InitializeDefault();
            else
            {
                var parsed = JsonConvert.DeserializeObject<QuestNpcMarkerProgress>(data.ToString());
                // Refills the existing list in place. If the saved object or its list is null, the
                // list is left empty rather than reset to defaults.
                QuestNpcMarkerProgress.SeenContacts.Clear();

                if (parsed?.SeenContacts != null)
                    QuestNpcMarkerProgress.SeenContacts.AddRange(parsed.SeenContacts);
            }

            await UniTask.Yield();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
