/*
 * Base for skill slots in the UI: it holds the serialized button, icon, MP cost and timer widgets,
 * plus the cooldown state that subclasses share. Initialize stores the skill and flags, gives the
 * icon its own material copy, looks up the skill's index in PlayerSkill and applies the
 * item-requirement look. Shader progress, timer text and the requirement check are helpers for
 * subclasses to call.
 */
using System;
using Client.VContainer;
using Game;
using Game.Skill;
using Player.Controller.PlayerSkill;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NorroVel.Localizations;

namespace UI.Item
{
    public abstract class SkillItemBase :  MonoHelper
    {
        [SerializeField] protected Button _buttonSkill;
        [SerializeField] protected RawImage _iconSkill;
        [SerializeField] protected GameObject _mpCost;
        [SerializeField] protected TextMeshProUGUI _mpCostLabel;
        [SerializeField] protected TextMeshProUGUI timerLabel;
        [SerializeField] protected Material _disableSkill;
        [HideInInspector] public Game.Skill.Skill Skill;


        protected int _indexSkill;
        protected int _skillCost;
        protected float _remainingTime;
        protected bool _isRunning = false;
        protected Material _iconMaterial;
        protected Material _defaultIconMaterial;

        protected bool _isShowTimer;
        protected bool _showDaleyAnimation;
        
        protected override void Awake()
        {
            if (Scope == null) return;
            base.Awake();
        }

        public virtual void Initialize(Game.Skill.Skill skill, bool showTimer = false, bool showDaleyAnimation = false)
        {
            Skill = skill;
            _isShowTimer = showTimer;
            _showDaleyAnimation = showDaleyAnimation;

            timerLabel.enabled = showTimer;
            _iconSkill.texture = skill.skillIcon;
            _iconSkill.uvRect = new Rect(0f, 0f, 1f, 1f);
            // Each call clones a material so shader writes affect only this icon. If an earlier
            // call left the icon showing the disabled material, the stored default is cloned
            // instead, so the grey material never becomes the new default.
            _iconMaterial = new Material(_iconSkill.material == _disableSkill && _defaultIconMaterial != null ? _defaultIconMaterial : _iconSkill.material);
            _defaultIconMaterial = _iconMaterial;
            _iconSkill.material = _iconMaterial;
            GetSkillIndex();
            UpdateItemRequirementVisual();
        }

        protected void SetDelayForSkill(float delay)
        {
            // Writes a 0..1 progress value to the icon shader; callers pass 1 when the skill is
            // ready and the elapsed fraction of the cooldown otherwise.
            _iconMaterial.SetFloat("_BW_Threshold", delay);
        }

        protected void GetSkillIndex()
        {
            _indexSkill = GameManager.I.PlayerSkill.FindSkillIndex(Skill.skillID);
        }

        protected void SetTimerView(float seconds)
        {
            timerLabel.text = Assets.Script.Game.GameHelper.FormatShortTime(TimeSpan.FromSeconds(seconds));
        }

        protected bool IsSkillAvailableByItemRequirement()
        {
            // With no GameManager, PlayerSkill or skill, the skill counts as available, so the
            // icon keeps its normal material.
            PlayerSkill playerSkill = GameManager.I != null ? GameManager.I.PlayerSkill : null;
            if (playerSkill == null || Skill == null)
            {
                return true;
            }

            // Converts the player's SkillCategory into the SkillType that the requirement check
            // takes; None and any other unlisted category fall to Active.
            Game.Skill.Enum.SkillType skillType = playerSkill.FindSkillType(Skill.skillID) switch
            {
                Player.Controller.SkillCategory.Passive => Game.Skill.Enum.SkillType.Passive,
                Player.Controller.SkillCategory.Support => Game.Skill.Enum.SkillType.Buff,
                Player.Controller.SkillCategory.Command => Game.Skill.Enum.SkillType.Command,
                _ => Game.Skill.Enum.SkillType.Active,
            };

            return playerSkill.IsSkillItemRequirementSatisfied(Skill, skillType);
        }

        protected void UpdateItemRequirementVisual()
        {
            if (_iconSkill == null)
            {
                return;
            }

            bool available = IsSkillAvailableByItemRequirement();
            // The disabled material is shown only when the requirement fails and one is assigned;
            // otherwise the clone made in Initialize is restored.
            _iconSkill.material = available || _disableSkill == null ? _defaultIconMaterial : _disableSkill;
        }
    }
}
