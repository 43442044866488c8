/*
 * Serializable data for one skill animation: which skill it belongs to, its clip and a timer
 * value, plus inherited speed settings.
 */
using System;
using UnityEngine;

namespace Player.Controller.PlayerAnimation
{
    [Serializable]
    public class AnimationSkill : AnimationWithTuning
    {
        public SkillCategory skillType;
        public int skillIndex;
        public AnimationClip animationSkill;
        public float activeTimer;
    }
}
