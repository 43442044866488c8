/*
 * Applies a support skill's instant effect to a player or an enemy and can spawn its buff effect
 * on the target. Both overloads return false and show nothing when the target or skill is null or
 * when the status rejects the effect. The effect is spawned only after the effect succeeded and
 * only when showFx is true.
 */
using PurrNet;
using UnityEngine;

namespace Game.Skill
{
    public static class SupportSkillEffectExecutor
    {
        public static bool ApplyInstantSupport(
            PlayerStatus targetPlayerStatus,
            ActiveSkillSupport skill,
            int amount,
            bool showFx = true)
        {
            if (targetPlayerStatus == null || skill == null)
                return false;

            if (!targetPlayerStatus.ApplyInstantSupport(skill.addAttribute, amount))
                return false;

            if (showFx)
                SpawnSupportBuffFx(skill, targetPlayerStatus.StatusEffectAnchor);

            return true;
        }

        public static bool ApplyInstantSupport(
            EnemyStatus targetEnemyStatus,
            ActiveSkillSupport skill,
            int amount,
            bool showFx = true)
        {
            if (targetEnemyStatus == null || skill == null)
                return false;

            if (!targetEnemyStatus.ApplyInstantSupport(skill.addAttribute, amount))
                return false;

            if (showFx)
                SpawnSupportBuffFx(skill, targetEnemyStatus.StatusEffectAnchor);

            return true;
        }

        /// <summary>
        /// The effect is parented to the anchor with zeroed local position and rotation, so it sits
        /// on the anchor and moves with it. A null skill, prefab or anchor skips spawning.
        /// </summary>
        public static void SpawnSupportBuffFx(ActiveSkillSupport skill, Transform targetAnchor)
        {
            if (skill?.buffFX == null || targetAnchor == null)
                return;

            var buffInstance = UnityProxy.Instantiate(skill.buffFX, targetAnchor);
            buffInstance.transform.localPosition = Vector3.zero;
            buffInstance.transform.localRotation = Quaternion.identity;
        }
    }
}
