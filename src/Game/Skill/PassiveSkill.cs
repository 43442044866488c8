/*
 * Skill subtype holding a passive attribute bonus and how its value is interpreted.
 */
using Game.Skill.Enum;
using UnityEngine;
using UnityEngine.Serialization;
using System;

namespace Game.Skill
{
	
	[System.Serializable]
	public class PassiveSkill : Skill
	{
		public string typeSkill = "Passive";
		public AddAttribute addAttribute;
		public float addValue;
		
		/// <summary>
		/// Keeps values that were serialized under the old field name "valueType".
		/// </summary>
		[FormerlySerializedAs("valueType")] 
		public ValueSkillType valueSkillType;
		[HideInInspector] public bool isAdd = false;
	}
}
