/*
 * Holds the serializable settings for one attack: its animation clip, effect object, sound, timing
 * values and damage multiplier. PurrEquals compares these field by field so PurrNet can check two
 * instances for equality.
 */
using System;
using PurrNet.Packing;
using Sound;
using UnityEngine;

namespace Player.Controller.PlayerAnimation
{
    [Serializable]
    public class AnimationAttack : IPurrEquatable<AnimationAttack>
    {
        public AnimationClip animation;
        public float flichValue;
        public GameObject attackFX;
        public SFXPlayerDamage soundFX;
        
        public float attackTimer = 0.5f;
        /// <summary>
        /// Clamps inspector entry to 0.01 through 1; the default of 1 sits at the top of that
        /// range.
        /// </summary>
        [Range(0.01f, 1f)]
        public float impactNormalizedTime = 1f;

        public float multipleDamage = 1f;

        public AnimationAttack() {}

        public bool PurrEquals(AnimationAttack other)
        {
            // Equal only when all seven fields match. Unity object fields go through PurrEquality,
            // while floats use exact ==, so 0.5f and 0.50001f count as different.
            if (PurrEquality<AnimationClip>.Equals(other.animation, animation) &&
                other.attackTimer == attackTimer &&
                other.impactNormalizedTime == impactNormalizedTime &&
                other.multipleDamage == multipleDamage &&
                other.flichValue == flichValue &&
                PurrEquality<GameObject>.Equals(other.attackFX, attackFX) &&
                PurrEquality<SFXPlayerDamage>.Equals(other.soundFX, soundFX))
            {
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
