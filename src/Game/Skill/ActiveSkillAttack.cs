/*
 * Serializable data for an attack skill: its animation, timing, MP cost, damage, range and area,
 * FX and sounds, targeting, and whether basic attacks resume afterwards. It only declares fields
 * and has no logic of its own.
 */
using Game.StatusEffects;
using Game.Skill.Enum;
using UnityEngine;
using Sound;

namespace Game.Skill
{
	[System.Serializable]
	public class ActiveSkillAttack : Skill
	{
		public AnimationClip animationAttack;
		public float attackTimer = 0.5f;
		public float castTime;
		public float castTimeFirst;
		/// <summary>
		/// Hidden from the Inspector, so designers do not set it there.
		/// </summary>
		[HideInInspector] public float castTimer;
		public float flichValue;
		/// <summary>
		/// Hidden from the Inspector, like castTimer.
		/// </summary>
		[HideInInspector] public bool isAdd;
		public int mpUse;
		public float multipleDamage = 1f;
		public int skillAccurate;
		public float skillArea;
		public GameObject skillFX;
		public GameObject castFX;
		public GameObject skillFxTarget;
		public float skillRange;
		public SkillTypeUsed SkillTypeUsed;
		public bool resumeBasicAttackAfterUse;
		public SFXCastSkill soundFxCast;
		public SFXPlayerDamage soundFxTarget;
		public float speedAnimation = 1f;
		public float speedAnimationFirst = 1f;
		public bool speedTuning;
		public TargetSkill targetSkill;
	}
}
