/*
 * Animation command exposing clip, cast time, skill category and a fixed-cast-speed flag, plus
 * separate prepare and execute steps.
 */
using UnityEngine;

namespace Player.Controller.PlayerAnimation.Command
{
    public interface IAnimationCommand
    {
        public AnimationClip Clip { get; }
        public float CastTime { get; }
        public SkillCategory SkillCategory { get; }
        public bool IsConstantCastSpeed { get; }
        public void Execute();
        public void PrepareExecute();
    }
}
