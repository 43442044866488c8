/*
 * Drives a StatusEffectController on a test GameObject through the shared EngineLoop, which
 * advances frames and game time. Target pairs the controller with an EffectTarget that logs every
 * apply and remove and counts periodic ticks. Effect builds effect data with fixed defaults. The
 * tests then check stacking, refreshing, identity, expiry, ticking and death, and the
 * ExportProgress/RestoreProgress round trip. Expectations about timing rest on the frame counts
 * passed to RunFrames and RunUntil.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Skill.Enum;
using Game.StatusEffects;
using UnityEngine;
using Xunit;

namespace Program.Tests.Game
{
    // Buffs, debuffs and over-time effects on a target: applied, stacked or refreshed, ticked and expired, saved and restored.
    [Collection("Engine")]
    public class StatusEffectControllerTests
    {
        /// <summary>
        /// Test double for the controller's target. An apply is logged as "+id" followed by "x" and
        /// the stack count, a removal as "-id", and a periodic tick increments Ticks.
        /// </summary>
        public sealed class EffectTarget : MonoBehaviour, IStatusEffectTarget
        {
            public bool Alive = true;
            public int Ticks;
            /// <summary>
            /// Ticks is at least 1 after its first increment, so the default of -1 never matches
            /// and the target never dies from ticks.
            /// </summary>
            public int DieOnTick = -1;
            public readonly List<string> Log = new List<string>();
            public bool IsAlive => Alive;
            public Transform StatusEffectAnchor => transform;
            public void ApplyStatusEffect(AppliedStatusEffect effect) => Log.Add($"+{effect.RuntimeId}x{effect.Stacks}");
            public void RemoveStatusEffect(AppliedStatusEffect effect) => Log.Add($"-{effect.RuntimeId}");

            public void ApplyPeriodicTick(AppliedStatusEffect effect)
            {
                // The target turns dead on exactly the DieOnTick-th tick. IsAlive reports this to
                // the controller from then on.
                if (++Ticks == DieOnTick)
                    Alive = false;
            }
        }

        public StatusEffectControllerTests()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Both components sit on one new GameObject, and the caller gets the controller together
        /// with the target it acts on.
        /// </summary>
        private static (StatusEffectController, EffectTarget) Target()
        {
            var go = new GameObject("Target");
            var target = go.AddComponent<EffectTarget>();
            return (go.AddComponent<StatusEffectController>(), target);
        }

        /// <summary>
        /// Every effect has magnitude 5 and maxStacks 3, and by default is a 1-second atk buff that
        /// refreshes its duration on reapplication.
        /// </summary>
        private static StatusEffectData Effect(string id, StatusEffectType type = StatusEffectType.Buff,
            StatusEffectStackMode mode = StatusEffectStackMode.RefreshDuration, float duration = 1f,
            AddAttribute attribute = AddAttribute.atk) =>
            new StatusEffectData
            {
                effectId = id, effectType = type, stackMode = mode, duration = duration,
                magnitude = 5f, maxStacks = 3, addAttribute = attribute
            };

        [Fact]
        public void An_applied_buff_runs_down_with_the_frames_and_expires()
        {
            var (controller, target) = Target();
            int changes = 0;
            controller.OnEffectsChanged += () => changes++;

            Assert.True(controller.TryApplyEffect(Effect("haste")));
            // After 30 frames about half of the 1-second duration is left, as the 0.45–0.55 range
            // asserts; that implies roughly 60 frames per simulated second.
            EngineLoop.RunFrames(30);
            Assert.True(controller.TryGetEffect("haste", out var haste));
            Assert.InRange(haste.RemainingDuration, 0.45f, 0.55f);

            // Expiry must come within 60 more frames. OnEffectsChanged fired twice: once on apply
            // and once on expiry.
            Assert.True(EngineLoop.RunUntil(() => !controller.HasEffect("haste"), 60));
            Assert.Equal(new[] { "+hastex1", "-haste" }, target.Log);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void Reapplying_refreshes_the_duration_or_is_ignored_by_stack_mode()
        {
            var (controller, _) = Target();
            controller.TryApplyEffect(Effect("shield"));
            var focus = Effect("focus", mode: StatusEffectStackMode.IgnoreIfExists, attribute: AddAttribute.accuracy);
            controller.TryApplyEffect(focus);
            EngineLoop.RunFrames(30);

            // Reapplying shield after half its time puts RemainingDuration back to exactly the
            // full 1 second.
            Assert.True(controller.TryApplyEffect(Effect("shield")));
            // focus uses IgnoreIfExists, so a second application is refused while the first is
            // active.
            Assert.False(controller.TryApplyEffect(focus));
            controller.TryGetEffect("shield", out var shield);
            Assert.Equal(1f, shield.RemainingDuration);
            // Neither reapplication added an entry, so shield and focus are still the only two.
            Assert.Equal(2, controller.ActiveEffects.Count);
        }

        [Fact]
        public void Buffs_stack_up_to_their_maximum_while_harmful_effects_only_refresh()
        {
            var (controller, target) = Target();
            for (int i = 0; i < 4; i++)
                Assert.True(controller.TryApplyEffect(Effect("might", mode: StatusEffectStackMode.Stack)));
            controller.TryGetEffect("might", out var might);
            // TotalMagnitude scales with stacks: 3 stacks × 5 magnitude = 15.
            Assert.Equal((3, 15f), (might.Stacks, might.TotalMagnitude));
            // Each new stack is logged as a removal of the old instance followed by an apply with
            // the higher count.
            Assert.Equal(new[] { "+mightx1", "-might", "+mightx2", "-might", "+mightx3" }, target.Log.Take(5));

            Assert.True(controller.TryApplyEffect(Effect("poison", StatusEffectType.DamageOverTime, StatusEffectStackMode.Stack)));
            // A DamageOverTime effect does not stack even in Stack mode. The second application is
            // accepted as a refresh and leaves Stacks at 1.
            Assert.True(controller.TryApplyEffect(Effect("poison", StatusEffectType.DamageOverTime, StatusEffectStackMode.Stack)));
            controller.TryGetEffect("poison", out var poison);
            Assert.Equal(1, poison.Stacks);

            var curse = Effect("curse", StatusEffectType.Debuff, StatusEffectStackMode.Stack);
            // With refreshing disabled, a harmful effect that cannot stack has nothing left to do,
            // so reapplication returns false.
            curse.canRefreshDuration = false;
            controller.TryApplyEffect(curse);
            Assert.False(controller.TryApplyEffect(curse));
        }

        [Fact]
        public void Effects_of_the_same_skill_type_and_attribute_count_as_one()
        {
            var (controller, _) = Target();
            // All four effects have an empty id. The two identical atk buffs merge into one entry,
            // while the Debuff and the def-attribute buff each count separately, giving 3.
            controller.TryApplyEffect(Effect(""));
            controller.TryApplyEffect(Effect(""));
            controller.TryApplyEffect(Effect("", StatusEffectType.Debuff));
            controller.TryApplyEffect(Effect("", attribute: AddAttribute.def));

            Assert.Equal(3, controller.ActiveEffects.Count);
        }

        [Fact]
        public void Dead_targets_and_missing_data_take_no_effect_and_removal_needs_a_known_id()
        {
            var (controller, target) = Target();
            // Null data is refused.
            Assert.False(controller.TryApplyEffect(null));
            controller.TryApplyEffect(Effect("ward"));
            // Removing an unknown id returns false and logs nothing.
            Assert.False(controller.RemoveEffect("other"));
            Assert.True(controller.RemoveEffect("ward"));
            Assert.Equal(new[] { "+wardx1", "-ward" }, target.Log);

            // Once the target is dead, a new application is refused and nothing is added.
            target.Alive = false;
            Assert.False(controller.TryApplyEffect(Effect("ward")));
            Assert.Empty(controller.ActiveEffects);
        }

        [Fact]
        public void Over_time_effects_tick_each_interval_and_a_killing_tick_clears_everything()
        {
            var (controller, target) = Target();
            // A 2.2-second effect with a 0.5-second interval ticks at 0.5, 1.0, 1.5 and 2.0
            // seconds, which is the 4 ticks asserted; 2.2 is not a tick boundary.
            var regen = Effect("regen", StatusEffectType.HealOverTime, duration: 2.2f);
            regen.tickInterval = 0.5f;
            controller.TryApplyEffect(regen);
            Assert.True(EngineLoop.RunUntil(() => !controller.HasEffect("regen"), 200));
            Assert.Equal(4, target.Ticks);

            var (victim, body) = Target();
            // The second bleed tick, at about 1.0 second, kills the target.
            body.DieOnTick = 2;
            var bleed = Effect("bleed", StatusEffectType.DamageOverTime, duration: 5f);
            bleed.tickInterval = 0.5f;
            victim.TryApplyEffect(bleed);
            victim.TryApplyEffect(Effect("haste", duration: 5f));
            // 90 frames is about 1.5 seconds, past the killing tick. No third tick follows, and
            // the 5-second haste is cleared along with the bleed.
            EngineLoop.RunFrames(90);
            Assert.Equal(2, body.Ticks);
            Assert.Empty(victim.ActiveEffects);
        }

        [Fact]
        public void Saved_effects_come_back_with_their_remaining_time_and_stacks_and_keep_running()
        {
            var (controller, _) = Target();
            controller.TryApplyEffect(Effect("might", mode: StatusEffectStackMode.Stack, duration: 3f));
            controller.TryApplyEffect(Effect("might", mode: StatusEffectStackMode.Stack, duration: 3f));
            var penalty = Effect("grade_penalty", StatusEffectType.Debuff, duration: 3f);
            // A system effect is left out of ExportProgress, so only might is saved.
            penalty.isSystemEffect = true;
            controller.TryApplyEffect(penalty);
            // About one second of the 3-second duration has elapsed, leaving roughly 2, hence the
            // 1.9–2.1 range.
            EngineLoop.RunFrames(60);

            var saved = controller.ExportProgress();
            var might = Assert.Single(saved);
            Assert.Equal(("might", 2), (might.effectId, might.stacks));
            Assert.InRange(might.remainingDuration, 1.9f, 2.1f);

            var (restored, target) = Target();
            // old is applied first to show that RestoreProgress replaces existing effects; the log
            // shows "-old" before the restored might.
            restored.TryApplyEffect(Effect("old"));
            // An entry with no time left is skipped on restore and leaves no log entry.
            saved.Add(new StatusEffectProgress { effectId = "spent", remainingDuration = 0f });
            restored.RestoreProgress(saved);

            Assert.Equal(new[] { "+oldx1", "-old", "+mightx2" }, target.Log);
            // 150 frames is about 2.5 seconds, more than the roughly 2 seconds the restored might
            // had left, so it expires on its own.
            Assert.True(EngineLoop.RunUntil(() => restored.ActiveEffects.Count == 0, 150));
        }
    }
}
