/*
 * Holds a playback speed and a flag for whether that speed applies, and lets the networking
 * library compare two instances by value.
 */
using System;
using PurrNet.Packing;

namespace Player.Controller.PlayerAnimation
{
    [Serializable]
    public class AnimationWithTuning : IPurrEquatable<AnimationWithTuning>
    {
        public bool speedTuning;
        public float speed = 1f;
        
        /// <summary>
        /// Equal only when both fields match exactly; speed is compared without tolerance, so 1f
        /// and 1.0001f count as different.
        /// </summary>
        public bool PurrEquals(AnimationWithTuning other)
        {
            if(other.speed != speed || other.speedTuning != speedTuning)
                return false;
            return true;
        }
    }
}
