/*
 * Runs the hero-creation menu, where the player cycles through the heroes held by SelectCharacter
 * and types a name that gates the start button. Starting calls the hero profile service
 * asynchronously and shows a popup if creation fails. On success it reloads hero storage and then
 * navigates to the lobby. The close button and the back action both return to the lobby without
 * creating anything. BaseScene.Start subscribes the back action and OnNavigatedFrom removes it.
 */
using Assets.Script.Navigation.Scenes.Lobby;
using Assets.Script.UI.Popups;
using Assets.Scripts.Navigation.Scenes;
using CharacterCreation;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using NorroVel.Localizations;
using Navigation.Scenes;
using PurrNet;
using SaveData;
using SaveData.DataStorage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace Navigation.Scenes.Menu
{
    internal class MenuScene : BaseScene
    {
        /// <summary>
        /// Each value is the step added to the hero index in SwitchCharacter, so Left selects the
        /// previous hero and Right the next.
        /// </summary>
        private enum Direction
        {
            Left = -1,
            Right = 1
        }

        [Inject] public NetworkManager NetworkManager { get; set; }
        [Inject] public HeroProgress HeroProgress { get; set; }
        [Inject] public HeroStorage HeroStorage { get; set; }
        [Inject] public IHeroProfileService HeroProfileService { get; set; }
        
        [SerializeField] private Button buttonStart;
        [SerializeField] private CanvasGroup _startButtonVisual;
        [SerializeField] private Button buttonClose;
        [SerializeField] private Button buttonNext;
        [SerializeField] private Button buttonBack;
        [SerializeField] private TMP_Text _playerName;
        [SerializeField] private TMP_InputField _playerField;
        [SerializeField] private Button helpButton;
        
        private const float DISABLED_START_ALPHA = 0.4f;
        
        /// <summary>
        /// Makes only the first focus of the name field wipe its starting text, so later focuses
        /// keep what the player typed.
        /// </summary>
        private bool _clearedOnce;
        /// <summary>
        /// Taken from SelectCharacter.Instance in InitUIHandlers, so SwitchCharacter and
        /// CreateHeroAndStartGame read the hero list and index only after that has run.
        /// </summary>
        private SelectCharacter selectCharacterScript;
        
        public override SceneType SceneType => SceneType.Menu;
        
        public override void OnNavigatedTo(NavigationArgs args) {}
        
        /// <summary>
        /// Removes the subscription that BaseScene.Start added, so Escape no longer triggers this
        /// scene's lobby navigation after it is left.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            if (BackButtonManager.Instance.BackButtonAction != null)
                BackButtonManager.Instance.BackButtonAction -= BackButtonActions;
        }

        protected override void BackButtonActions()
        {
            NavigationService.Navigate(new LobbyNavigationAgrs());
        }
        
        protected override void InitUIHandlers()
        {
            buttonStart?.onClick.AddListener(OnStartClicked);
            buttonClose?.onClick.AddListener(() => NavigationService.Navigate(new LobbyNavigationAgrs()));
            buttonNext?.onClick.AddListener(() => SwitchCharacter(Direction.Right));
            buttonBack?.onClick.AddListener(() => SwitchCharacter(Direction.Left));
            _playerField?.onSelect.AddListener(_ =>
            {
                if (_clearedOnce)
                    return;

                _playerField.text = string.Empty;
                _clearedOnce = true;
            });
            _playerField?.onValueChanged.AddListener(_ => SetInteractable());
            helpButton?.onClick.AddListener(OnHelpClicked);
            
            selectCharacterScript = SelectCharacter.Instance;
            
            // Evaluates the field's starting text once, so the start button's state is correct
            // before any edit.
            SetInteractable();
        }
        
        private void SwitchCharacter(Direction direction)
        {
            var maxCount = selectCharacterScript.Hero.Count;
            // Mathf.Repeat wraps the index in both directions: with 3 heroes, index 2 moving Right
            // gives Repeat(3, 3) = 0, and index 0 moving Left gives Repeat(-1, 3) = 2.
            selectCharacterScript.indexHero = (int)Mathf.Repeat(selectCharacterScript.indexHero + (int)direction, maxCount);
            selectCharacterScript.UpdateHero(selectCharacterScript.indexHero);
        }
        
        private void OnStartClicked()
        {
            CreateHeroAndStartGame().Forget();
        }

        /// <summary>
        /// Reads the name and the selected hero's class, then awaits the profile service. On
        /// failure it shows a popup and stays on this scene.
        /// </summary>
        private async UniTaskVoid CreateHeroAndStartGame()
        {
            // Reads the input field when one is assigned and falls back to the name label
            // otherwise.
            var nameHero = _playerField != null ? _playerField.text : _playerName.text;
            if (string.IsNullOrWhiteSpace(nameHero) || nameHero == ConstantsGame.DefaultInput)
                nameHero = ConstantsGame.DefaultName;

            var heroCreated = await HeroProfileService.CreateHeroAsync(
                nameHero,
                selectCharacterScript.Hero[selectCharacterScript.indexHero].classType);

            if (!heroCreated)
            {
                // A taken name is reported by this exact error key and gets a localized info
                // popup, so the player can pick another name.
                if (HeroProfileService.LastErrorMessage == "hero_name_taken")
                {
                    WindowsManager.Open<PopupMessage>()
                        .InitPopup(
                            PopupMessage.TypeMessage.Info,
                            LockitKey.hero_creation_name_taken_message.Translate(),
                            LockitKey.hero_creation_name_taken_title.Translate());
                    return;
                }

                // Any other failure shows an error popup with the service's message, or a generic
                // connection text when that message is blank.
                var popup = WindowsManager.Open<PopupMessage>();
                popup.InitPopup(
                    PopupMessage.TypeMessage.Error,
                    string.IsNullOrWhiteSpace(HeroProfileService.LastErrorMessage)
                        ? "Unable to contact the authorization service. Please try again."
                        : HeroProfileService.LastErrorMessage,
                    "Connection Error");
                return;
            }

            // The load is awaited before navigating, so it finishes before the lobby is requested.
            await HeroStorage.Load();
            NavigationService.Navigate(new LobbyNavigationAgrs());
        }
        
        private void OnHelpClicked()
        {
            
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            buttonStart?.onClick.RemoveListener(OnStartClicked);
            buttonClose?.onClick.RemoveAllListeners();
            buttonNext?.onClick.RemoveAllListeners();
            buttonBack?.onClick.RemoveAllListeners();
            _playerField?.onEndEdit.RemoveAllListeners();
            helpButton?.onClick.RemoveAllListeners();
        }
        
        private void SetInteractable()
        {
            // The name must be non-blank, differ from the default input and be 4 to 8 characters
            // long, counting spaces. For example, "Ann" (3 characters) disables the button and
            // "Annabel" (7 characters) enables it.
            var value = _playerField.text;
            var interactable = !string.IsNullOrWhiteSpace(value) &&
                               value != ConstantsGame.DefaultInput &&
                               value.Length >= 4 && value.Length <= 8;

            buttonStart.interactable = interactable;

            if (_startButtonVisual != null)
                _startButtonVisual.alpha = interactable ? 1f : DISABLED_START_ALPHA;
        }
    }
}
