/*
 * Mirrors a player's equipment grade penalty level as one system status effect on the
 * PlayerStatus's StatusEffectController, found by a fixed effect id. SyncGradePenaltyEffect clamps
 * the level, removes the effect at zero, keeps an existing effect whose source skill id matches
 * the level, and otherwise replaces it with freshly built data. The built effect carries no stat
 * change itself; its name, icon and FX come from SystemSkillDatabase when available, and its
 * description shows the calculator's percentages for that level.
 */
using Game.Skill;
using Game.Skill.Enum;
using Game.StatusEffects;
using Menu;
using UnityEngine;

namespace Game.Combat
{
    /// <summary>
    /// 장비 등급 페널티 강도를 별도 상태이상으로 노출하고 계산에도 연결합니다.
    /// 이 효과는 시간이 아니라 장착 슬롯에서 페널티가 해제되면 제거됩니다.
    /// </summary>
    public static class EquipmentPenaltyStatusEffectService
    {
        /// <summary>
        /// Every lookup, removal and IsGradePenaltyEffect check matches on this id; effects already
        /// applied under a different id would no longer be found.
        /// </summary>
        private const string GradePenaltyEffectId = "system_equipment_grade_penalty";
        /// <summary>
        /// One year in seconds (31,536,000), so the timer never ends it in practice and only a sync
        /// removes it.
        /// </summary>
        private const float SystemEffectDuration = 365f * 24f * 60f * 60f;

        public static bool IsGradePenaltyEffect(AppliedStatusEffect effect)
        {
            return effect?.RuntimeId == GradePenaltyEffectId;
        }

        public static void SyncGradePenaltyEffect(PlayerStatus playerStatus, int gradePenaltyLevel)
        {
            // Unity's implicit bool treats a destroyed PlayerStatus as missing, so nothing is
            // done.
            var controller = playerStatus ? playerStatus.StatusEffectController : null;
            if (controller == null)
            {
                return;
            }

            // Negative levels clamp to 0 and remove the effect; levels above 4 are treated as 4.
            gradePenaltyLevel = EquipmentPenaltyCalculator.ClampGradePenaltyLevel(gradePenaltyLevel);
            if (gradePenaltyLevel <= 0)
            {
                RemoveGradePenaltyEffects(controller);
                return;
            }

            int sourceSkillId = SystemSkillDatabase.GetEquipmentGradePenaltySkillId(gradePenaltyLevel);
            // Each level maps to its own source skill id, so an unchanged level returns early
            // instead of reapplying the effect on every call.
            if (controller.TryGetEffect(GradePenaltyEffectId, out var existingEffect) &&
                existingEffect?.Data != null &&
                existingEffect.Data.sourceSkillId == sourceSkillId)
            {
                return;
            }

            // Clearing first ensures at most one copy exists after the new effect is applied.
            RemoveGradePenaltyEffects(controller);
            controller.TryApplyEffect(BuildGradePenaltyEffectData(gradePenaltyLevel), null);
        }

        private static void RemoveGradePenaltyEffects(StatusEffectController controller)
        {
            // Repeats until RemoveEffect reports nothing removed, so duplicate copies are also
            // cleared.
            while (controller.RemoveEffect(GradePenaltyEffectId))
            {
            }
        }

        private static StatusEffectData BuildGradePenaltyEffectData(int gradePenaltyLevel)
        {
            int linearReductionPercent =
                EquipmentPenaltyCalculator.GetGradePenaltyLinearReductionPercent(gradePenaltyLevel);
            int multiplierReductionPercent = EquipmentPenaltyCalculator.GetGradePenaltyReductionPercent(gradePenaltyLevel);
            ActiveSkillSupport skillData = null;
            var systemSkillDatabase = SystemSkillDatabase.Instance;
            int sourceSkillId = SystemSkillDatabase.GetEquipmentGradePenaltySkillId(gradePenaltyLevel);
            // Without the database skillData stays null, so the name falls back to "Equipment
            // Grade Penalty" and the icon and FX are null.
            if (systemSkillDatabase != null)
            {
                systemSkillDatabase.TryGetSkillBySkillId(sourceSkillId, out skillData);
            }

            // Magnitude 0 with no attribute and isVisualOnly means the effect only shows the
            // penalty; at level 3 the text reads accuracy and move speed 30%, the others 40%.
            return new StatusEffectData
            {
                effectId = GradePenaltyEffectId,
                effectName = $"{skillData?.skillName ?? "Equipment Grade Penalty"} lvl.{gradePenaltyLevel}",
                description = "The equipped item's grade doesn't match your level, so penalties are incurred: " +
                              $"Decrease accuracy by {linearReductionPercent}%, Critical Rate by {multiplierReductionPercent}%, " +
                              $"Atk. Spd. by {multiplierReductionPercent}%, P. Atk. by {multiplierReductionPercent}%, " +
                              $"and Move Speed by {linearReductionPercent}%.",
                sourceSkillId = sourceSkillId,
                effectType = StatusEffectType.Debuff,
                targetType = StatusEffectTargetType.Self,
                stackMode = StatusEffectStackMode.RefreshDuration,
                addAttribute = AddAttribute.none,
                valueSkillType = ValueSkillType.Absolute,
                magnitude = 0f,
                duration = SystemEffectDuration,
                tickInterval = 1f,
                maxStacks = 1,
                canRefreshDuration = true,
                isVisualOnly = true,
                isSystemEffect = true,
                effectIcon = skillData?.skillIcon,
                applyFx = skillData?.buffFX
            };
        }
    }
}
