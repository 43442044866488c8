/*
 * Applies status effects on the server and packs a controller's effects into StatusEffectProgress
 * arrays for replication. The apply calls check for nulls and then forward to the target's
 * StatusEffectController. BuildSnapshot copies the controller's exported progress.
 * BuildVisualSnapshot instead filters ActiveEffects down to a capped list marked visual-only. The
 * presentation methods push a received snapshot onto a player's controller, or clear it. A null or
 * empty input returns the shared EmptySnapshot array rather than null.
 */
using System.Collections.Generic;
using Game.StatusEffects;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// 服务器权威状态效果入口。
    ///
    /// 它也负责把权威状态打包成可复制数据。
    /// </summary>
    public static class ServerBuffService
    {
        /// <summary>
        /// Cap on the entries BuildVisualSnapshot emits. With 100 replicable active effects, only
        /// the 64 at the highest list indices are returned.
        /// </summary>
        public const int MAX_VISUAL_EFFECTS = 64;
        /// <summary>
        /// Shared zero-length result for every null or empty case, so callers can iterate without
        /// null checks and no new array is allocated; the same instance is handed out on each such
        /// call.
        /// </summary>
        private static readonly StatusEffectProgress[] EmptySnapshot = new StatusEffectProgress[0];

        /// <summary>
        /// Returns false without touching any controller when the player, its controller or the
        /// effect data is null; otherwise the controller's own result is passed back.
        /// </summary>
        public static bool TryApplyEffect(PlayerStatus target, StatusEffectData effectData, Object source)
        {
            if (target?.StatusEffectController == null || effectData == null)
            {
                return false;
            }

            return target.StatusEffectController.TryApplyEffect(effectData, source);
        }

        public static bool TryApplyEffect(EnemyStatus target, StatusEffectData effectData, Object source)
        {
            if (target?.StatusEffectController == null || effectData == null)
            {
                return false;
            }

            return target.StatusEffectController.TryApplyEffect(effectData, source);
        }

        /// <summary>
        /// A null player maps to a null controller, which the overload below turns into
        /// EmptySnapshot.
        /// </summary>
        public static StatusEffectProgress[] BuildSnapshot(PlayerStatus target)
        {
            return BuildSnapshot(target != null ? target.StatusEffectController : null);
        }

        public static StatusEffectProgress[] BuildSnapshot(StatusEffectController controller)
        {
            if (controller == null)
            {
                return EmptySnapshot;
            }

            // The exported list is copied into a new array; a null or empty export yields
            // EmptySnapshot.
            List<StatusEffectProgress> snapshot = controller.ExportProgress();
            if (snapshot == null || snapshot.Count == 0)
            {
                return EmptySnapshot;
            }

            return snapshot.ToArray();
        }

        public static StatusEffectProgress[] BuildVisualSnapshot(StatusEffectController controller)
        {
            if (controller == null)
            {
                return EmptySnapshot;
            }

            IReadOnlyList<AppliedStatusEffect> active = controller.ActiveEffects;
            // The first pass only counts, so the result array can be allocated at its exact size.
            int count = 0;
            // Walks ActiveEffects from the end and stops at the cap. For example, with 70 active
            // replicable effects, the count stops at 64, and the second pass fills indices 69 down
            // to 6.
            for (int i = active.Count - 1; i >= 0 && count < MAX_VISUAL_EFFECTS; i--)
            {
                if (CanReplicateVisual(active[i]))
                {
                    count++;
                }
            }

            if (count == 0)
            {
                return EmptySnapshot;
            }

            StatusEffectProgress[] snapshot = new StatusEffectProgress[count];
            int output = 0;
            // Uses the same backward order and the same filter as the counting pass; if the two
            // passes disagreed, the array would end with null slots.
            for (int i = active.Count - 1; i >= 0 && output < count; i--)
            {
                AppliedStatusEffect effect = active[i];
                if (!CanReplicateVisual(effect))
                {
                    continue;
                }

                snapshot[output++] = new StatusEffectProgress
                {
                    effectId = effect.RuntimeId,
                    sourceSkillId = effect.Data.sourceSkillId,
                    effectType = effect.Data.effectType,
                    remainingDuration = effect.RemainingDuration,
                    stacks = effect.Stacks,
                    isVisualOnly = true
                };
            }

            return snapshot;
        }

        private static bool CanReplicateVisual(AppliedStatusEffect effect)
        {
            // Only effects that have data, are not expired, are not system effects and have a
            // positive sourceSkillId are replicated. For example, an effect with sourceSkillId 0
            // is skipped.
            return effect?.Data != null && !effect.IsExpired && !effect.Data.isSystemEffect && effect.Data.sourceSkillId > 0;
        }

        /// <summary>
        /// A null player or controller is a silent no-op; suppressPresentation is passed through
        /// unchanged.
        /// </summary>
        public static void ApplySnapshotToPresentation(
            PlayerStatus target,
            StatusEffectProgress[] snapshot,
            bool suppressPresentation = false)
        {
            if (target?.StatusEffectController == null)
            {
                return;
            }

            target.StatusEffectController.ReplacePresentationSnapshot(snapshot, suppressPresentation);
        }

        public static void ClearPresentation(PlayerStatus target)
        {
            target?.StatusEffectController?.ClearPresentationEffects();
        }
    }
}
