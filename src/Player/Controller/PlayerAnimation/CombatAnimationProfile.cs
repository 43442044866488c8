/*
 * An asset, created from the editor menu, that pairs a combat animation style with two attack
 * animation lists, one for normal and one for critical attacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Player.Controller.PlayerAnimation
{
    [CreateAssetMenu(fileName = "CombatAnimationProfile", menuName = "WorldOfHero/Animation/Combat Animation Profile")]
    public sealed class CombatAnimationProfile : ScriptableObject
    {
        public CombatAnimationStyle style;
        /// <summary>
        /// Starts as an empty list, so code reading a freshly created asset sees no entries rather
        /// than null.
        /// </summary>
        public List<AnimationAttack> normalAttack = new();
        public List<AnimationAttack> criticalAttack = new();
    }
}
