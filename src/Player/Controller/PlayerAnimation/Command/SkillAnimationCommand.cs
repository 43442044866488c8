/*
 * Wraps one skill animation as a command. It holds the clip, cast time and speed flag for
 * playback, plus a skill owner, category and index. Together these name the effect to trigger.
 * PrepareExecute and Execute both pass that same category and index to the owner.
 */
using Player.Controller.PlayerSkill;
using UnityEngine;

namespace Player.Controller.PlayerAnimation.Command
{
    public sealed class SkillAnimationCommand : IAnimationCommand
    {
        private readonly global::Player.Controller.PlayerSkill.PlayerSkill _playerSkill;
        private readonly int _index;
        public AnimationClip Clip { get; }
        /// <summary>
        /// Unlike the clip and speed flag, cast time and category can change after the command is
        /// built.
        /// </summary>
        public float CastTime { get; set; }
        public SkillCategory SkillCategory { get; set; }
        public bool IsConstantCastSpeed { get; }

        public SkillAnimationCommand(global::Player.Controller.PlayerSkill.PlayerSkill playerSkill, SkillCategory type, int index,
            AnimationClip clip, float castTime, bool isConstantCastSpeed)
        {
            _playerSkill = playerSkill;
            SkillCategory = type;
            _index = index;
            Clip = clip;
            IsConstantCastSpeed = isConstantCastSpeed;
            CastTime = castTime;
        }

        /// <summary>
        /// Reads SkillCategory at call time, so a category changed after construction applies here
        /// and in PrepareExecute.
        /// </summary>
        public void Execute()
        {
            _playerSkill.SetSkillEffect(SkillCategory, _index);
        }

        public void PrepareExecute()
        {
            _playerSkill.PrepareSkillEffect(SkillCategory, _index);
        }
    }
}
