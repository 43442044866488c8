/*
 * Shows one active quest in a HUD bar: its localized name, the short title of its current
 * condition, an icon, and either a step percentage with a slider or an item/enemy counter with a
 * picture. Awake stores the icon's default sprite, hides the bar, and then waits one player-loop
 * step before subscribing to game events on E and drawing the first state. Every subscribed event
 * calls SetView, which always starts from ResetView and then fills the widgets for the chosen
 * quest from QuestProgressService and QuestCatalog. Icon sprites created from quest textures are
 * owned here and destroyed on the next reset, the next icon change or OnDestroy.
 */
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Game.Quest;
using NorroVel.Localizations;
using NorroVel.Tools;
using SaveData.DataStorage;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace Assets.Script.GUI
{
    public class QuestBar : MonoHelper, IAutoInjectable
    {
        [SerializeField] private GameObject questBar;
        [SerializeField] private TMP_Text questName;
        [SerializeField] private TMP_Text questDescription;
        [SerializeField] private TMP_Text questProgress;
        [SerializeField] private Slider questSlider;
        [SerializeField] private Image questIcon;
        [SerializeField] private GameObject questItemObject;
        [SerializeField] private RawImage questItemTexture;
        [SerializeField] private Slider questItemSlider;
        [SerializeField] private TMP_Text questItemSliderText;

        private QuestProgressData _questProgress;
        private Sprite _defaultQuestIconSprite;
        private Sprite _runtimeQuestIconSprite;
        private QuestTextParser _questTextParser;

        [Inject] public QuestCatalog QuestCatalog { get; set; }
        [Inject] public QuestProgressService QuestProgressService { get; set; }
        [Inject] public QuestManager QuestManager { get; set; }
        [Inject] public Menu.ItemData ItemsData { get; set; }

        protected override void Awake()
        {
            base.Awake();
            EnsureQuestTextParser();
            // The default sprite is read before ResetView runs, because ResetView and SetQuestIcon
            // put this sprite back whenever a quest has no icon texture.
            _defaultQuestIconSprite = questIcon != null ? questIcon.sprite : null;
            ResetView();
            InitAsync().Forget();
        }

        private async UniTaskVoid InitAsync()
        {
            // Subscribing and the first SetView run one player-loop step after Awake, not inside
            // it.
            await UniTask.Yield();
            SubscribeEvents();
            SetView();
        }

        /// <summary>
        /// Matches the KillEnemy event signature; the enemy status is not used, and the whole view
        /// is rebuilt.
        /// </summary>
        private void SetView(EnemyStatus enemyStatus)
        {
            SetView();
        }

        // Обёртка для событий без аргументов
        private void SetViewNoArgs()
        {
            SetView();
        }

        private void SetView()
        {
            // Starting from a hidden, empty bar means every early return below leaves the bar
            // hidden, with no leftovers from the previous quest.
            ResetView();

            if (QuestProgressService == null || QuestCatalog == null || !QuestCatalog.HasAny)
                return;

            var activeQuests = QuestProgressService.GetAllActive();
            if (activeQuests == null || activeQuests.Count == 0)
                return;

            _questProgress = SelectQuestForDisplay(activeQuests);
            // A selected quest that is already complete hides the bar. The code does not fall back
            // to another active quest.
            if (_questProgress == null || _questProgress.IsComplete)
                return;
            
            var questSetting = QuestCatalog.GetById(_questProgress.QuestId);
            // CurrentCondition must index into Condition. For example, with 3 conditions and
            // CurrentCondition 3, nothing is shown.
            if (questSetting == null || questSetting.Condition.Count <= _questProgress.CurrentCondition)
                return;

            questBar.SetActive(true);

            questName.text = LocalizationManager.TranslateKey(questSetting.QuestName);
            questDescription.text = GetCurrentConditionShortTitle(questSetting, _questProgress);
            SetQuestIcon(questSetting);
            ConfigureQuestProgress(questSetting, _questProgress);
        }

        /// <summary>
        /// Uses the quest reported by LastChangedQuestId if it is still in the active list, and
        /// otherwise the last active quest. Example: active ids [5, 8] give 5 when
        /// LastChangedQuestId is 5, and 8 when it is 12 or null.
        /// </summary>
        private QuestProgressData SelectQuestForDisplay(System.Collections.Generic.IReadOnlyList<QuestProgressData> activeQuests)
        {
            var fallback = System.Linq.Enumerable.LastOrDefault(activeQuests);
            if (fallback == null)
                return null;

            if (QuestProgressService.LastChangedQuestId is int changedQuestId)
            {
                var changedProgress = System.Linq.Enumerable.FirstOrDefault(activeQuests, progress => progress.QuestId == changedQuestId);
                if (changedProgress != null)
                    return changedProgress;
            }

            return fallback;
        }

        private void SubscribeEvents()
        {
            if (E == null)
                return;

            // Removing the handlers first keeps repeated calls from registering each handler
            // twice.
            UnsubscribeEvents();
            E.LoadDataComplete += SetViewNoArgs;
            E.QuestPlayerLoaded += SetViewNoArgs;
            E.ChangeQuestStatus += SetViewNoArgs;
            E.DropItem += SetViewNoArgs;
            E.PickUpItem += SetViewNoArgs;
            E.KillEnemy += SetView; // Используем SetView напрямую, т.к. он принимает EnemyStatus
        }

        private void UnsubscribeEvents()
        {
            if (E == null)
                return;

            E.LoadDataComplete -= SetViewNoArgs;
            E.QuestPlayerLoaded -= SetViewNoArgs;
            E.ChangeQuestStatus -= SetViewNoArgs;
            E.DropItem -= SetViewNoArgs;
            E.PickUpItem -= SetViewNoArgs;
            E.KillEnemy -= SetView;
        }

        /// <summary>
        /// Writes to every serialized widget without null checks, so all of them must be assigned
        /// in the inspector. The icon stays visible only if a default sprite exists.
        /// </summary>
        private void ResetView()
        {
            questBar.SetActive(false);
            questName.text = string.Empty;
            questProgress.text = string.Empty;
            questDescription.text = string.Empty;
            questSlider.value = 0;
            questItemObject.SetActive(false);
            questItemTexture.texture = null;
            questItemSlider.value = 0;
            questItemSliderText.text = string.Empty;
            ClearRuntimeQuestIcon();
            questIcon.sprite = _defaultQuestIconSprite;
            questIcon.enabled = _defaultQuestIconSprite != null;
        }

        private void SetQuestIcon(QuestSetting questSetting)
        {
            if (questIcon == null)
                return;

            // Any sprite from an earlier call is destroyed first, so at most one runtime sprite
            // exists at a time.
            ClearRuntimeQuestIcon();

            if (questSetting?.QuestIconTexture == null)
            {
                questIcon.sprite = _defaultQuestIconSprite;
                questIcon.enabled = _defaultQuestIconSprite != null;
                return;
            }

            // The sprite spans the whole texture and has its pivot at the centre.
            _runtimeQuestIconSprite = Sprite.Create(
                questSetting.QuestIconTexture,
                new Rect(0f, 0f, questSetting.QuestIconTexture.width, questSetting.QuestIconTexture.height),
                new Vector2(0.5f, 0.5f));
            questIcon.sprite = _runtimeQuestIconSprite;
            questIcon.enabled = true;
            questIcon.preserveAspect = true;
        }

        /// <summary>
        /// Destroys only the sprite this class created; the default sprite is never destroyed here.
        /// </summary>
        private void ClearRuntimeQuestIcon()
        {
            if (_runtimeQuestIconSprite == null)
                return;

            PurrNet.UnityProxy.Destroy(_runtimeQuestIconSprite);
            _runtimeQuestIconSprite = null;
        }

        private void OnDestroy()
        {
            UnsubscribeEvents();
            ClearRuntimeQuestIcon();
        }

        /// <summary>
        /// Returns an empty string when there is no current condition or its short-title key is
        /// blank. Otherwise it translates the key and passes it through a parser rebuilt for this
        /// quest and condition.
        /// </summary>
        private string GetCurrentConditionShortTitle(QuestSetting questSetting, QuestProgressData progressData)
        {
            var currentCondition = QuestCatalog?.GetCurrentCondition(progressData);
            if (currentCondition == null)
                return string.Empty;

            var shortTitleKey = currentCondition.QuestShortTitle;
            if (string.IsNullOrWhiteSpace(shortTitleKey))
                return string.Empty;

            var translatedText = LocalizationManager.TranslateKey(shortTitleKey);
            EnsureQuestTextParser(questSetting, progressData, currentCondition);
            return _questTextParser?.Parse(translatedText) ?? translatedText;
        }

        /// <summary>
        /// Builds the parser's value lookup. For the quest passed in, it returns the current
        /// condition's target: EnemyCount for Hunting, ItemCount for Collect, 0 for other types.
        /// Any other quest id is answered by QuestManager.GetQuestCondition, or 0 without a
        /// manager. From Awake the arguments are null, so only that second path applies.
        /// </summary>
        private void EnsureQuestTextParser(QuestSetting currentQuestSetting = null, QuestProgressData currentProgressData = null, QuestCondition currentCondition = null)
        {
            System.Func<int, int> getConditionValue = questId =>
            {
                if (currentQuestSetting != null &&
                    currentProgressData != null &&
                    currentCondition != null &&
                    currentQuestSetting.QuestId == questId)
                {
                    return currentCondition.conditionType switch
                    {
                        ConditionType.Hunting => currentCondition.EnemyCount,
                        ConditionType.Collect => currentCondition.ItemCount,
                        _ => 0,
                    };
                }

                return QuestManager == null ? 0 : QuestManager.GetQuestCondition(questId);
            };

            _questTextParser = new QuestTextParser(getConditionValue, null, "FFD392");
        }

        /// <summary>
        /// The step widgets and the item widgets are mutually exclusive: one group is active
        /// exactly when the other is hidden.
        /// </summary>
        private void ConfigureQuestProgress(QuestSetting questSetting, QuestProgressData progressData)
        {
            var currentCondition = QuestCatalog?.GetCurrentCondition(progressData);
            var shouldShowItemProgress = ShouldShowQuestItemProgress(progressData, currentCondition);
            var stepProgress = GetQuestStepProgress(questSetting, progressData);

            if (questProgress != null)
            {
                questProgress.gameObject.SetActive(!shouldShowItemProgress);
                questProgress.text = FormatPercent(stepProgress);
            }

            if (questSlider != null)
            {
                questSlider.gameObject.SetActive(!shouldShowItemProgress);
                questSlider.value = stepProgress;
            }

            ConfigureQuestItemProgress(questSetting, progressData, currentCondition, shouldShowItemProgress);
        }

        private float GetQuestStepProgress(QuestSetting questSetting, QuestProgressData progressData)
        {
            if (questSetting?.Condition == null || questSetting.Condition.Count == 0 || progressData == null)
                return 0f;

            // Counts the current step as reached. Example: CurrentCondition 1 of 4 conditions
            // gives (1+1)/4 = 0.5, shown as "50%".
            return Mathf.Clamp01((progressData.CurrentCondition + 1f) / questSetting.Condition.Count);
        }

        private void ConfigureQuestItemProgress(
            QuestSetting questSetting,
            QuestProgressData progressData,
            QuestCondition currentCondition,
            bool shouldShowItemProgress)
        {
            if (questItemObject == null)
                return;

            questItemObject.SetActive(shouldShowItemProgress);
            if (!shouldShowItemProgress)
                return;

            var progress = GetCurrentConditionProgress(progressData, currentCondition);
            if (questItemSlider != null)
                questItemSlider.value = progress;

            if (questItemSliderText != null)
                questItemSliderText.text = GetCurrentConditionProgressText(progressData, currentCondition);

            if (questItemTexture != null)
                questItemTexture.texture = ResolveCurrentConditionTexture(questSetting, currentCondition);
        }

        /// <summary>
        /// The item counter appears only for Collect or Hunting conditions on a quest that is not
        /// yet rewarded.
        /// </summary>
        private static bool ShouldShowQuestItemProgress(QuestProgressData progressData, QuestCondition currentCondition)
        {
            return progressData != null &&
                   !progressData.IsRewarded &&
                   currentCondition != null &&
                   (currentCondition.conditionType == ConditionType.Collect ||
                    currentCondition.conditionType == ConditionType.Hunting);
        }

        /// <summary>
        /// A zero or negative target gives 0 instead of dividing by zero. Example: 3 kills of 5
        /// gives 0.6, and 7 of 5 clamps to 1.
        /// </summary>
        private static float GetCurrentConditionProgress(QuestProgressData progressData, QuestCondition currentCondition)
        {
            if (progressData == null || currentCondition == null)
                return 0f;

            return currentCondition.conditionType switch
            {
                ConditionType.Hunting when currentCondition.EnemyCount > 0 =>
                    Mathf.Clamp01((float)progressData.CurrentEnemyCount / currentCondition.EnemyCount),
                ConditionType.Collect when currentCondition.ItemCount > 0 =>
                    Mathf.Clamp01((float)progressData.CurrentItemCount / currentCondition.ItemCount),
                _ => 0f,
            };
        }

        /// <summary>
        /// The current count is clamped into the range 0 to target, so 7 kills of 5 displays "5/5".
        /// </summary>
        private static string GetCurrentConditionProgressText(QuestProgressData progressData, QuestCondition currentCondition)
        {
            if (progressData == null || currentCondition == null)
                return string.Empty;

            return currentCondition.conditionType switch
            {
                ConditionType.Hunting => $"{Mathf.Clamp(progressData.CurrentEnemyCount, 0, currentCondition.EnemyCount)}/{currentCondition.EnemyCount}",
                ConditionType.Collect => $"{Mathf.Clamp(progressData.CurrentItemCount, 0, currentCondition.ItemCount)}/{currentCondition.ItemCount}",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// For Collect conditions this prefers the item's image from ItemsData. Otherwise, or when
        /// the item has no image, it uses the quest icon texture.
        /// </summary>
        private Texture ResolveCurrentConditionTexture(QuestSetting questSetting, QuestCondition currentCondition)
        {
            if (currentCondition == null)
                return questSetting?.QuestIconTexture;

            if (currentCondition.conditionType == ConditionType.Collect)
            {
                var itemTexture = ItemsData?.Get_Item(currentCondition.ItemId)?.item_Img;
                return itemTexture ?? questSetting?.QuestIconTexture;
            }

            return currentCondition.conditionType == ConditionType.Hunting
                ? questSetting?.QuestIconTexture
                : questSetting?.QuestIconTexture;
        }

        /// <summary>
        /// Example: 0.666 becomes 67 after rounding, giving "67%"; values outside 0–100 are
        /// clamped.
        /// </summary>
        private static string FormatPercent(float value)
        {
            return Mathf.Clamp(Mathf.RoundToInt(value * 100f), 0, 100) + "%";
        }
    }
}
