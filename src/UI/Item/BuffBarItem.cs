/*
 * Fills one buff-bar icon in one of three modes: a consumable cooldown with a fixed deadline, an
 * applied status effect whose icon and hint skill come from a chain of fallbacks, or a plain skill
 * with no timer. Each initializer sets the icon and wires the click and cursor hint. The two timed
 * modes start StartTimerLoop, which rereads the remaining time once a second and destroys the
 * object when it reaches zero. InitializeCursorHint chooses the popup content from whichever of
 * the cooldown item, skill or status effect is set.
 */
using System;
using Assets.Script.UI.Popups;
using Cysharp.Threading.Tasks;
using Game;
using Game.Skill;
using Game.Skill.Enum;
using Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Game.StatusEffects;
using NorroVel.Localizations;

namespace UI.Item
{
    public class BuffBarItem : SkillItemBase
    {
        private AppliedStatusEffect _statusEffect;
        private Menu.Item _cooldownItem;
        /// <summary>
        /// Absolute end time on the unscaled clock, so the countdown does not follow changes to the
        /// time scale.
        /// </summary>
        private double _cooldownDeadline;
        private CursorHintTrigger _cursorHint;

        public void InitializeConsumableCooldown(Menu.Item item, double deadline)
        {
            _cooldownItem = item;
            _cooldownDeadline = deadline;
            _iconSkill.texture = item.item_Img;
            // Uses the full item texture, whereas status effects take their UV rect from the
            // effect data.
            _iconSkill.uvRect = new Rect(0, 0, 1, 1);
            timerLabel.enabled = true;
            _buttonSkill.onClick.AddListener(OnShowHint);
            BindCursorHint();
            StartTimerLoop().Forget();
        }

        public void InitializeStatusEffect(AppliedStatusEffect effect, Game.Skill.Skill sourceSkill = null, bool showTimer = true)
        {
            if (effect?.Data == null)
            {
                return;
            }

            this.Skill = sourceSkill;
            _isShowTimer = showTimer;
            _showDaleyAnimation = false;
            timerLabel.enabled = showTimer;

            // Icon fallback order: the effect's own icon, then the passed skill, then the skill
            // found by sourceSkillId, then the enemy support skill with that id. The last two
            // steps are skipped for system effects and for id 0. A skill found along the way also
            // becomes the hint skill when none was passed.
            Texture icon = effect.Data.effectIcon;
            if (icon == null && sourceSkill != null)
            {
                icon = sourceSkill.skillIcon;
            }

            if (icon == null && !effect.Data.isSystemEffect && effect.Data.sourceSkillId != 0)
            {
                Game.Skill.Skill resolvedSkill = StatusEffectSkillResolver.ResolveSourceSkill(effect.Data.sourceSkillId);
                icon = resolvedSkill != null ? resolvedSkill.skillIcon : null;
                if (this.Skill == null)
                {
                    this.Skill = resolvedSkill;
                }
            }

            if (icon == null
                && !effect.Data.isSystemEffect
                && effect.Data.sourceSkillId != 0
                && EnemySupportSkillDatabase.Instance != null
                && EnemySupportSkillDatabase.Instance.TryGetSkillBySkillId(effect.Data.sourceSkillId, out ActiveSkillSupport supportSkill))
            {
                icon = supportSkill.skillIcon;
                if (this.Skill == null)
                {
                    this.Skill = supportSkill;
                }
            }

            _iconSkill.texture = icon;
            _iconSkill.uvRect = effect.Data.effectIconUvRect;
            // A per-item copy of the material, so later changes to this icon's material do not
            // alter other graphics that share the original.
            _iconMaterial = new Material(_iconSkill.material);
            _iconSkill.material = _iconMaterial;
            _statusEffect = effect;
            _remainingTime = effect.RemainingDuration;
            // -1 when the effect has no source skill.
            _indexSkill = sourceSkill != null ? GameManager.I.PlayerSkill.FindSkillIndex(sourceSkill.skillID) : -1;
            string itemName = effect.RuntimeId;
            // Falls back to "StatusEffect_" plus the effect type when the runtime id is blank.
            name = string.IsNullOrWhiteSpace(itemName) ? $"StatusEffect_{effect.Data.effectType}" : itemName;
            _buttonSkill.onClick.AddListener(OnShowHint);
            BindCursorHint();
            SetTimerView(_remainingTime);
            if (_isShowTimer)
            {
                StartTimerLoop().Forget();
            }
        }

        public void InitializeSkill(Game.Skill.Skill skill)
        {
            if (skill == null)
            {
                return;
            }

            this.Skill = skill;
            _isShowTimer = false;
            _showDaleyAnimation = false;
            timerLabel.enabled = false;
            _iconSkill.texture = skill.skillIcon;
            _iconSkill.uvRect = new Rect(0, 0, 1, 1);
            _iconMaterial = new Material(_iconSkill.material);
            _defaultIconMaterial = _iconMaterial;
            _iconSkill.material = _iconMaterial;
            _buttonSkill.onClick.AddListener(OnShowHint);
            BindCursorHint();
        }

        protected virtual async UniTaskVoid StartTimerLoop()
        {
            _isRunning = true;

            while (_isRunning)
            {
                // A status effect reports its own remaining seconds, or 0 once the effect is gone,
                // which ends the loop. A cooldown subtracts the current unscaled time from its
                // deadline.
                _remainingTime = _cooldownItem == null
                    ? (_statusEffect?.RemainingDuration ?? 0f)
                    : (float)(_cooldownDeadline - Time.unscaledTimeAsDouble);

                if (_remainingTime <= 0f)
                {
                    timerLabel.enabled = false;
                    _isShowTimer = false;
                    Destroy(gameObject);
                    break;
                }

                // Cooldowns show whole seconds rounded up, so 4.2 remaining shows as 5 and the
                // label never reads 0 while time remains.
                SetTimerView(_cooldownItem != null ? Mathf.Ceil(_remainingTime) : _remainingTime);
                
                // Waits one second, on unscaled time for cooldowns and on scaled time for status
                // effects. The token cancels when the object is destroyed, and
                // SuppressCancellationThrow turns that into true so the loop exits instead of
                // throwing.
                bool shouldBreakLoop = await UniTask.Delay(
                    TimeSpan.FromSeconds(1), 
                    _cooldownItem != null,
                    PlayerLoopTiming.Update,
                    this.GetCancellationTokenOnDestroy()).SuppressCancellationThrow();
                        
                if (shouldBreakLoop) break;
            }
        }

        private void OnShowHint()
        {
            // When UsesCursor is true the click does nothing, and the hint comes only from the
            // trigger bound in BindCursorHint.
            if (CursorHintTrigger.UsesCursor)
            {
                return;
            }

            var window = WindowsManager.Open<PopupHint>();
            InitializeCursorHint(window);
        }

        private void OnDestroy()
        {
            _buttonSkill.onClick.RemoveListener(OnShowHint);
        }

        void BindCursorHint()
        {
            // The trigger is added once and reused, so a repeated initialization rebinds it
            // instead of stacking components.
            if (_cursorHint == null)
            {
                _cursorHint = _buttonSkill.gameObject.AddComponent<CursorHintTrigger>();
            }

            _cursorHint.Bind(WindowsManager, InitializeCursorHint);
        }

        void InitializeCursorHint(PopupHint window)
        {
            // Priority is the cooldown item, then the skill, then the status effect data; with
            // none of them set, the popup is left as opened.
            if (_cooldownItem != null)
            {
                window.Initialized(_cooldownItem);
                return;
            }

            if (Skill != null)
            {
                window.Initialized(SkillType.Buff, Skill);
                return;
            }

            if (_statusEffect?.Data != null)
            {
                window.Initialized(_statusEffect.Data);
            }
        }
    }
}
