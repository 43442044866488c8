/*
 * Wraps one animation clip in a serializable class. Two instances are equal when PurrEquality
 * finds their clips equal.
 */
using System;
using PurrNet.Packing;
using UnityEngine;

namespace Player.Controller.PlayerAnimation
{
    [Serializable]
    public class AnimationBase : IPurrEquatable<AnimationBase>
    {
        public AnimationClip animation;

        public AnimationBase() { }

        public bool PurrEquals(AnimationBase other)
        {
            if (PurrEquality<AnimationClip>.Equals(other.animation, animation))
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
