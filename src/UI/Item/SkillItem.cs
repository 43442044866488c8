/*
 * Draws one skill slot: its icon, its level badge, and a greyed material when the player lacks the
 * item the skill requires. It also shows a hint on click or cursor and can place the skill on the
 * action bar. Initialized sets the skill and subscribes to equipment and status events, each of
 * which reruns UpdateItemRequirementVisual. OnDestroy detaches those handlers from the same event
 * system they were attached to.
 */
using System;
using Assets.Script.UI.Popups;
using Client.VContainer;
using Game;
using Game.Core.Interface;
using Game.EventSystem;
using Game.Skill;
using Game.Skill.Enum;
using Helpers;
using Menu;
using TMPro;
using UI.Message;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using SaveData.DataStorage;

namespace UI.Item
{
    /// <summary>
    /// Представление одного слота навыка.
    /// </summary>
    public class SkillItem : MonoHelper, NorroVel.Tools.IAutoInjectable, IHint, Helpers.IActionBarEntrySource
    {
        [SerializeField] private Button skillHelpButton;
        [SerializeField] private RawImage textureIcon;
        [SerializeField] private TMP_Text levelName;
        [SerializeField] private Material disableSkill;
        /// <summary>
        /// The icon's material from before any swap; UpdateItemRequirementVisual switches between
        /// it and disableSkill.
        /// </summary>
        private Material _defaultIconMaterial;
        /// <summary>
        /// Kept so that unsubscribing reaches the same event system even if GameManager.I has
        /// changed or is gone by then.
        /// </summary>
        private GameEventSystem _subscribedEventSystem;

        private CursorHintTrigger _cursorHint;

        private static ActionBarPanel ActionBarPanel => ActionBarPanel.I;

        public int ItemId { get; private set; }
        public Game.Skill.Skill Skill { get; private set; }
        public SkillType Type { get; private set; }
        public RawImage TextureIcon => textureIcon;
        public ActionBarEntryType EntryType => ActionBarEntryType.Skill;
        /// <summary>
        /// 0 when no skill is set.
        /// </summary>
        public int EntryId => Skill?.skillID ?? 0;

        public void Initialized(Game.Skill.Skill skill, SkillType type)
        {
            this.Skill = skill;
            this.ItemId = skill.skillID;
            this.Type = type;
            textureIcon.texture = Skill.skillIcon;
            // Captured only on the first call; otherwise a later call could store disableSkill as
            // the default if the icon was greyed at that moment.
            if (_defaultIconMaterial == null)
            {
                _defaultIconMaterial = textureIcon.material;
            }
            skillHelpButton.onClick.AddListener(HintClick);
            SetLevelSkill();
            BindCursorHint();
            SubscribeEquipmentEvents();
            UpdateItemRequirementVisual();
        }

        public void HintClick()
        {
            if (CursorHintTrigger.UsesCursor)
            {
                return;
            }

            WindowsManager.Open<PopupHint>().Initialized(Type, Skill);
        }

        public bool AddItemToSkillHotBar(Transform transformParent)
        {
            // False when no action bar panel exists; otherwise the panel decides whether this
            // entry can be placed under the given parent.
            return ActionBarPanel != null && ActionBarPanel.TryPlace(this, transformParent);
        }
        
        private void SetLevelSkill()
        {
            // Command skills never show a level badge.
            if (Skill is CommandSkill)
            {
                SetLevelBadgeVisible(false);
                return;
            }

            var currentLevel = GameManager.I?.PlayerSkill?.GetSkillCurrentLevel(Skill.skillID) ?? 0;
            // The badge shows only for skills that must be learned and have a level above 0. The
            // text is set either way, for example "Lv:3", or "Lv:0" when no player skill data is
            // found.
            bool shouldShow = Skill.isNeedLearn && currentLevel > 0;
            SetLevelBadgeVisible(shouldShow);
            var rank = currentLevel;
            levelName.text = "Lv:" + rank;
        }

        private void SetLevelBadgeVisible(bool isVisible)
        {
            if (levelName == null)
            {
                return;
            }

            var badge = levelName.transform.parent;
            // Hides the badge container when the label sits inside one. If the label's parent is
            // this slot itself, only the label is toggled, so the whole slot stays visible.
            if (badge != null && badge != transform)
            {
                badge.gameObject.SetActive(isVisible);
                return;
            }

            levelName.gameObject.SetActive(isVisible);
        }

        private void SubscribeEquipmentEvents()
        {
            // Unsubscribing first keeps repeated Initialized calls from adding each handler twice.
            UnsubscribeEquipmentEvents();

            var eventSystem = GameManager.I != null ? GameManager.I.E : null;
            if (eventSystem == null)
            {
                return;
            }

            _subscribedEventSystem = eventSystem;
            eventSystem.PutEquipItem += UpdateItemRequirementVisual;
            eventSystem.RemoteEquipItem += UpdateItemRequirementVisual;
            eventSystem.EquipmentPlayerLoaded += UpdateItemRequirementVisual;
            eventSystem.ChangePlayerStatus += UpdateItemRequirementVisual;
        }

        private void UnsubscribeEquipmentEvents()
        {
            var eventSystem = _subscribedEventSystem;
            if (eventSystem == null)
            {
                return;
            }

            eventSystem.PutEquipItem -= UpdateItemRequirementVisual;
            eventSystem.RemoteEquipItem -= UpdateItemRequirementVisual;
            eventSystem.EquipmentPlayerLoaded -= UpdateItemRequirementVisual;
            eventSystem.ChangePlayerStatus -= UpdateItemRequirementVisual;
            _subscribedEventSystem = null;
        }

        private void UpdateItemRequirementVisual()
        {
            if (textureIcon == null || Skill == null)
            {
                return;
            }

            var playerSkill = GameManager.I != null ? GameManager.I.PlayerSkill : null;
            // Without player skill data the requirement counts as met, and without a disableSkill
            // material the icon keeps its default look.
            bool hasRequirement = playerSkill == null
                                  || playerSkill.IsSkillItemRequirementSatisfied(Skill, Type);

            textureIcon.material = hasRequirement || disableSkill == null
                ? _defaultIconMaterial
                : disableSkill;
        }

        private void OnDestroy()
        {
            if (skillHelpButton != null)
            {
                skillHelpButton.onClick.RemoveListener(HintClick);
            }

            UnsubscribeEquipmentEvents();
        }

        void BindCursorHint()
        {
            if (_cursorHint == null)
            {
                _cursorHint = skillHelpButton.gameObject.AddComponent<CursorHintTrigger>();
            }

            _cursorHint.Bind(WindowsManager, InitializeCursorHint);
        }

        void InitializeCursorHint(PopupHint window)
        {
            window.Initialized(Type, Skill);
        }
    }
}
