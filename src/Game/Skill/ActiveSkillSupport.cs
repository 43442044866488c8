/*
 * Serializable data for a support skill, configured in the Inspector. It picks a support action
 * mode and describes a status effect: its type, targets, stacking, scaled value, tick interval,
 * duration and stack cap. It also holds cast and animation timing, MP cost, FX and sounds.
 * SupportSkillEffectBuilder turns these values into StatusEffectData. StatusEffectSkillResolver
 * reads them back by skill ID to fill in effect data.
 */
using System;
using Game.Skill.Enum;
using UnityEngine;
using Game.StatusEffects;
using Sound;

namespace Game.Skill
{
	[System.Serializable]
	public class ActiveSkillSupport : Skill
	{
		[Tooltip("Главный режим support-скилла: статус-эффект, мгновенный эффект или utility-действие.")]
		public SupportActionType supportActionType = SupportActionType.StatusEffect;
		[Tooltip("Тип эффекта: бафф, дебафф, периодический урон или периодическое лечение.")]
		public StatusEffectType effectType;
		[Tooltip("Стабильный идентификатор эффекта. Генерируется автоматически из Skill ID и доступен только для чтения.")]
		[ReadOnlyInInspector]
		public string effectId = "";
		[Tooltip("На кого можно применять эффект: на себя, врага, союзника или комбинацию этих вариантов.")]
		public StatusEffectTargetMask effectTargetMask;
		[Tooltip("Что делать при повторном наложении того же эффекта: обновить, игнорировать или стакать.")]
		public StatusEffectStackMode stackMode;
		[Tooltip("Какая характеристика участвует в эффекте. Для DoT это может быть источник масштаба, например atk.")]
		public AddAttribute addAttribute;
		[Tooltip("Как трактовать значение Add Value: как абсолютное число или как процент.")]
		public ValueSkillType valueSkillType;
		[Tooltip("Сила эффекта. Для Percentage это процент, для Absolute — фиксированное значение.")]
		public float addValue = 0f;
		[Tooltip("Интервал между тиками для периодических эффектов.")]
		public float tickInterval = 1f;
		[Tooltip("Длительность эффекта в секундах.")]
		public float duration;
		[Tooltip("Можно ли обновлять длительность эффекта при повторном наложении.")]
		public bool canRefreshDuration = true;
		[Tooltip("Максимальное количество стаков эффекта.")]
		public int maxStacks = 1;
		[Tooltip("Скрывать ли этот скилл в части всплывающих окон интерфейса.")]
		public bool isNeedHideOnPopup = false;
		[Tooltip("Стоимость использования скилла в MP.")]
		public int mpUse;
		[HideInInspector] public float castTimer = 0f;
		[Tooltip("Время каста перед применением эффекта.")]
		public float castTime = 0;
		[Tooltip("Служебная длительность активного состояния или анимационного окна скилла.")]
		public float activeTimer = 0.5f;
		[Tooltip("Множитель скорости анимации скилла.")]
		public float speedAnimation = 1f;
		[Tooltip("FX, который появляется на цели при наложении эффекта.")]
		public GameObject buffFX = null;
		[Tooltip("FX каста, который появляется на источнике при активации скилла.")]
		public GameObject castFX = null;
		[Tooltip("Анимационный клип, который проигрывается при использовании support-скилла.")]
		public AnimationClip animationSupport = null;
		[Tooltip("Звуковой эффект применения/попадания скилла.")]
		public SFXPlayerDamage soundFX = default;
		[Tooltip("Звук каста до применения эффекта.")]
		public SFXCastSkill soundFxCast = default;
		[HideInInspector] public bool isAdd = false;
	}
}
