/*
 * Represents one status effect applied to a target: its definition data, remaining time, time
 * accrued toward the next tick, stack count and the source that applied it. An instance is built
 * live from a StatusEffectData and a source object, or rebuilt from a saved or replicated
 * StatusEffectProgress, and ToProgress turns it back into that flat form. The owning controller
 * calls Advance every frame to count down the duration and learn how many periodic ticks fell due.
 * It calls AddStack or RefreshDuration when a matching effect arrives again, and Matches decides
 * what counts as matching. The Purrnet_ accessors and PurrEquals read, write and compare every
 * field, including the non-serialized ones.
 */
using System;
using Game.StatusEffects;
using UnityEngine;
using PurrNet;
using PurrNet.Packing;

namespace Game.StatusEffects
{
    [Serializable]
    public sealed class AppliedStatusEffect : IPurrEquatable<AppliedStatusEffect>
    {
        [SerializeField] private StatusEffectData _data;
        [SerializeField] private float _remainingDuration;
        /// <summary>
        /// Time accrued toward the next periodic tick; the leftover carries between Advance calls
        /// and starts at 0 in both constructors.
        /// </summary>
        [SerializeField] private float _tickTimer;
        [SerializeField] private int _stacks;
        /// <summary>
        /// Holds 0 when there is no source; it is the only trace of the source that ToProgress
        /// writes out.
        /// </summary>
        [SerializeField] private int _sourceInstanceId;
        /// <summary>
        /// Not saved by Unity; when true the controller still runs the timers but skips
        /// ApplyPeriodicTick.
        /// </summary>
        [NonSerialized] private bool _suppressPeriodicTicks;
        /// <summary>
        /// Not saved, so instances rebuilt from progress always have a null source.
        /// </summary>
        [NonSerialized] private UnityEngine.Object _source;

        /// <summary>
        /// Keeps the caller's data object by reference, so later writes to _data, such as those in
        /// ApplyPresentationProgress, also change that shared object. A negative authored duration
        /// is clamped to 0, which makes the effect expired from the start.
        /// </summary>
        public AppliedStatusEffect(StatusEffectData data, UnityEngine.Object source)
        {
            _data = data;
            _remainingDuration = data != null ? Mathf.Max(0f, data.duration) : 0f;
            _tickTimer = 0f;
            _stacks = 1;
            _sourceInstanceId = source != null ? source.GetInstanceID() : 0;
            _source = source;
        }

        public AppliedStatusEffect(StatusEffectProgress progress, bool suppressPeriodicTicks = false)
        {
            // A null progress gives a default definition with 0 remaining time, so IsExpired is
            // true at once.
            if (progress == null)
            {
                _data = new StatusEffectData();
                _remainingDuration = 0f;
                _tickTimer = 0f;
                _stacks = 1;
                _sourceInstanceId = 0;
                _suppressPeriodicTicks = suppressPeriodicTicks;
                return;
            }

            // The duration is set to the remaining time, so a later RefreshDuration or AddStack
            // restores only the saved remainder: 3 s left of a 10 s effect refreshes back to 3 s.
            // The interval floor keeps the division in Advance away from zero.
            _data = new StatusEffectData
            {
                effectId = progress.effectId ?? string.Empty,
                effectName = progress.effectName ?? string.Empty,
                description = progress.description ?? string.Empty,
                sourceSkillId = progress.sourceSkillId,
                effectType = progress.effectType,
                targetType = progress.targetType,
                stackMode = progress.stackMode,
                addAttribute = progress.addAttribute,
                valueSkillType = progress.valueSkillType,
                magnitude = progress.magnitude,
                duration = Mathf.Max(0f, progress.remainingDuration),
                tickInterval = Mathf.Max(0.01f, progress.tickInterval),
                maxStacks = Mathf.Max(1, progress.maxStacks),
                canRefreshDuration = progress.canRefreshDuration,
                isVisualOnly = progress.isVisualOnly,
                isSystemEffect = progress.isSystemEffect
            };
            // Fills further runtime fields of the new definition before the timing fields below
            // are set.
            StatusEffectSkillResolver.HydrateRuntimeData(_data);
            _remainingDuration = Mathf.Max(0f, progress.remainingDuration);
            _tickTimer = 0f;
            // Stacks are raised to at least 1 here but are not capped at maxStacks.
            _stacks = Mathf.Max(1, progress.stacks);
            _sourceInstanceId = progress.sourceInstanceId;
            _suppressPeriodicTicks = suppressPeriodicTicks;
            _source = null;
        }

        public StatusEffectData Data => _data;
        public float RemainingDuration => _remainingDuration;
        public int Stacks => _stacks;
        public int SourceInstanceId => _sourceInstanceId;
        public UnityEngine.Object Source => _source;
        public string RuntimeId => _data?.RuntimeId ?? string.Empty;
        /// <summary>
        /// Zero or negative stacks count as 1; magnitude 5 with 3 stacks gives 15.
        /// </summary>
        public float TotalMagnitude => (_data?.magnitude ?? 0f) * Mathf.Max(1, _stacks);
        public bool SuppressPeriodicTicks => _suppressPeriodicTicks;
        /// <summary>
        /// Exactly 0 counts as expired.
        /// </summary>
        public bool IsExpired => _remainingDuration <= 0f;
        public bool IsPeriodic => _data != null && _data.IsPeriodic && _data.tickInterval > 0f;

        /// <summary>
        /// Writes the remaining time, not the full duration, so the constructor above rebuilds the
        /// same remainder. The tick timer is not written, so progress toward the next tick is lost
        /// on restore. With no data, it falls back to interval 1, maxStacks 1 and refresh allowed.
        /// </summary>
        public StatusEffectProgress ToProgress()
        {
            return new StatusEffectProgress
            {
                effectId = _data?.effectId ?? string.Empty,
                effectName = _data?.effectName ?? string.Empty,
                description = _data?.description ?? string.Empty,
                sourceSkillId = _data?.sourceSkillId ?? 0,
                effectType = _data?.effectType ?? 0,
                targetType = _data?.targetType ?? 0,
                stackMode = _data?.stackMode ?? 0,
                addAttribute = _data?.addAttribute ?? Game.Skill.Enum.AddAttribute.none,
                valueSkillType = _data?.valueSkillType ?? 0,
                magnitude = _data?.magnitude ?? 0f,
                remainingDuration = _remainingDuration,
                tickInterval = _data != null ? Mathf.Max(0.01f, _data.tickInterval) : 1f,
                stacks = _stacks,
                maxStacks = _data != null ? Mathf.Max(1, _data.maxStacks) : 1,
                canRefreshDuration = _data == null || _data.canRefreshDuration,
                isVisualOnly = _data != null && _data.isVisualOnly,
                isSystemEffect = _data != null && _data.isSystemEffect,
                sourceInstanceId = _sourceInstanceId
            };
        }

        /// <summary>
        /// Overwrites only the timing, stack and flag fields from a replicated snapshot and forces
        /// isVisualOnly to true; id, type and magnitude stay as they were, and the tick timer is
        /// left untouched.
        /// </summary>
        public void ApplyPresentationProgress(StatusEffectProgress progress)
        {
            if (progress == null || _data == null)
                return;

            _data.duration = Mathf.Max(0f, progress.remainingDuration);
            _data.tickInterval = Mathf.Max(0.01f, progress.tickInterval);
            _data.maxStacks = Mathf.Max(1, progress.maxStacks);
            _data.canRefreshDuration = progress.canRefreshDuration;
            _data.isVisualOnly = true;
            _data.isSystemEffect = progress.isSystemEffect;
            _remainingDuration = Mathf.Max(0f, progress.remainingDuration);
            _stacks = Mathf.Max(1, progress.stacks);
            _sourceInstanceId = progress.sourceInstanceId;
        }

        /// <summary>
        /// Matching has a fixed priority. When both ids are non-blank, only the ids decide, so two
        /// different ids never match. Otherwise an equal non-blank RuntimeId matches: with both ids
        /// blank, names "Burn" and "Burn" match. Failing that, the skill id, effect type and added
        /// attribute must all agree.
        /// </summary>
        public bool Matches(StatusEffectData other)
        {
            if (_data == null || other == null)
                return false;

            if (!string.IsNullOrWhiteSpace(_data.effectId)
                && !string.IsNullOrWhiteSpace(other.effectId))
            {
                return _data.effectId == other.effectId;
            }

            if (!string.IsNullOrWhiteSpace(RuntimeId)
                && RuntimeId == other.RuntimeId)
            {
                return true;
            }

            return _data.sourceSkillId == other.sourceSkillId
                   && _data.effectType == other.effectType
                   && _data.addAttribute == other.addAttribute;
        }

        /// <summary>
        /// Does nothing when the definition forbids refreshing.
        /// </summary>
        public void RefreshDuration()
        {
            if (_data == null || !_data.canRefreshDuration)
                return;

            _remainingDuration = Mathf.Max(0f, _data.duration);
        }

        /// <summary>
        /// Stacks stop at maxStacks: at 3 of 3 another call leaves 3 but still refreshes the
        /// duration if that is allowed.
        /// </summary>
        public void AddStack()
        {
            int maxStacks = Mathf.Max(1, _data?.maxStacks ?? 1);
            _stacks = Mathf.Min(maxStacks, _stacks + 1);
            if (_data != null && _data.canRefreshDuration)
                _remainingDuration = Mathf.Max(0f, _data.duration);
        }

        /// <summary>
        /// Returns how many periodic ticks fell due during deltaTime, and 0 for non-periodic or
        /// finished effects.
        /// </summary>
        public int Advance(float deltaTime)
        {
            // Also repairs a negative remaining time to 0 on the way out.
            if (_data == null || deltaTime <= 0f || _remainingDuration <= 0f)
            {
                _remainingDuration = Mathf.Max(0f, _remainingDuration);
                return 0;
            }

            float previousRemainingDuration = _remainingDuration;
            // Only the part of the frame the effect was alive for counts toward ticks: 0.3 s left
            // with a 0.5 s frame gives 0.3.
            float alive = Mathf.Min(deltaTime, previousRemainingDuration);
            _remainingDuration = Mathf.Max(0f, previousRemainingDuration - deltaTime);

            if (!IsPeriodic)
                return 0;

            // Non-periodic effects returned above, so their timer never grows.
            _tickTimer += alive;
            float tickInterval = Mathf.Max(0.01f, _data.tickInterval);
            // Interval 1 s, timer 0.8 and 1.5 alive gives 2.3, so 2 ticks are due and 0.3 is
            // carried over.
            int ticks = Mathf.FloorToInt(_tickTimer / tickInterval);
            if (ticks <= 0)
                return 0;

            _tickTimer -= tickInterval * ticks;
            return ticks;
        }

        /// <summary>
        /// These accessors read and write the fields directly, without the clamping the
        /// constructors apply.
        /// </summary>
        public StatusEffectData Purrnet_Get__data() => _data;

        public float Purrnet_Get__remainingDuration() => _remainingDuration;

        public float Purrnet_Get__tickTimer() => _tickTimer;

        public int Purrnet_Get__stacks() => _stacks;

        public int Purrnet_Get__sourceInstanceId() => _sourceInstanceId;

        public bool Purrnet_Get__suppressPeriodicTicks() => _suppressPeriodicTicks;

        public UnityEngine.Object Purrnet_Get__source() => _source;

        public void Purrnet_Set__data(StatusEffectData value)
        {
            _data = value;
        }

        public void Purrnet_Set__remainingDuration(float value)
        {
            _remainingDuration = value;
        }

        public void Purrnet_Set__tickTimer(float value)
        {
            _tickTimer = value;
        }

        public void Purrnet_Set__stacks(int value)
        {
            _stacks = value;
        }

        public void Purrnet_Set__sourceInstanceId(int value)
        {
            _sourceInstanceId = value;
        }

        public void Purrnet_Set__suppressPeriodicTicks(bool value)
        {
            _suppressPeriodicTicks = value;
        }

        public void Purrnet_Set__source(UnityEngine.Object value)
        {
            _source = value;
        }

        /// <summary>
        /// Expects a non-null other; compares every field exactly, floats included, and compares
        /// the source by Unity object equality.
        /// </summary>
        public bool PurrEquals(AppliedStatusEffect other) => 
            PurrEquality<StatusEffectData>.Equals(other._data, _data)
            && other._remainingDuration == _remainingDuration
            && other._tickTimer == _tickTimer
            && other._stacks == _stacks
            && other._sourceInstanceId == _sourceInstanceId
            && other._suppressPeriodicTicks == _suppressPeriodicTicks
            && other._source == _source;
    }
}
