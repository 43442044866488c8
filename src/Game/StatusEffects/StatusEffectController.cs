/*
 * Keeps the list of status effects on one object and mirrors every add, change and removal into
 * the IStatusEffectTarget component found on the same GameObject. Effects arrive in three ways:
 * TryApplyEffect for live gameplay under stack-mode rules, TryApplyReplicatedEffect and
 * ReplacePresentationSnapshot for visual-only copies built from replicated progress, and
 * RestoreProgress for saved progress; ExportProgress produces that saved form. A controller
 * holding at least one effect joins a static list. A hidden Driver object, created on the first
 * registration, ticks that list each frame through TickAll, advancing durations, firing periodic
 * ticks and dropping expired effects. Whether timers may run depends on the hero or enemy identity
 * being on the server, or on the list being a presentation snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.StatusEffects;
using PurrNet;
using Server;
using UnityEngine;

namespace Game.StatusEffects
{
    [DisallowMultipleComponent]
    public class StatusEffectController : MonoBehaviour
    {
        /// <summary>
        /// One driver shared by all controllers, created lazily by EnsureDriverExists.
        /// </summary>
        private static Driver _driver;
        /// <summary>
        /// Controllers that currently hold effects; _isRegisteredForProcessing keeps each one in
        /// here at most once.
        /// </summary>
        private static readonly List<StatusEffectController> ActiveControllers = new();

        /// <summary>
        /// When this reference does not implement IStatusEffectTarget, CacheTarget scans the
        /// object's components instead.
        /// </summary>
        [SerializeField] private MonoBehaviour _targetBehaviour;
        [SerializeField] private HeroIdentity _heroIdentity;
        [SerializeField] private EnemyIdentity _enemyIdentity;
        /// <summary>
        /// Order carries meaning: refreshed or stacked effects are moved to the end, so the last
        /// entry is the most recently renewed.
        /// </summary>
        [SerializeField] private List<AppliedStatusEffect> _activeEffects = new();
        /// <summary>
        /// Honoured only on objects without a HeroIdentity, so heroes keep their effects through a
        /// disable.
        /// </summary>
        [SerializeField] private bool _clearEffectsOnDisable = true;
        private IStatusEffectTarget _target;
        /// <summary>
        /// When set, OnDisable only unregisters and leaves the effects in place.
        /// </summary>
        private bool _suspendDisableClear;
        private bool _isRegisteredForProcessing;
        /// <summary>
        /// Set while the list holds replicated visual copies; it lets a spawned non-server identity
        /// still run timers. A new live effect or ClearEffects resets it.
        /// </summary>
        private bool _isPresentationSnapshot;

        public IReadOnlyList<AppliedStatusEffect> ActiveEffects => _activeEffects;
        public event Action OnEffectsChanged;

        /// <summary>
        /// Counts Awake calls minus OnDestroy calls, held at 0 or above.
        /// </summary>
        public static int LiveControllerCount { get; private set; }

        public static int ProcessingControllerCount => ActiveControllers.Count;

        /// <summary>
        /// Target and identities are cached before UpdateProcessingState, so effects already
        /// serialized into the list get registered for ticking.
        /// </summary>
        private void Awake()
        {
            LiveControllerCount++;
            CacheAuthorityReferences();
            CacheTarget();
            UpdateProcessingState();
        }

        private void OnValidate()
        {
            CacheAuthorityReferences();
        }

        private void OnDestroy()
        {
            UnregisterForProcessing();
            LiveControllerCount = Mathf.Max(0, LiveControllerCount - 1);
        }

        /// <summary>
        /// Unregisters first, so a disabled controller is never ticked even when its effects are
        /// kept.
        /// </summary>
        private void OnDisable()
        {
            UnregisterForProcessing();
            if (_suspendDisableClear)
                return;

            if (_clearEffectsOnDisable && ShouldClearEffectsOnDisable())
                ClearEffects();
        }

        /// <summary>
        /// Returns true when the effect is added, stacked or refreshed, and false when the target
        /// is missing or dead, the data is null, or the stack mode rejects the repeat.
        /// </summary>
        public bool TryApplyEffect(StatusEffectData effectData, UnityEngine.Object source = null)
        {
            CacheTarget();
            if (_target == null || effectData == null || !_target.IsAlive)
                return false;

            AppliedStatusEffect existing = FindMatchingEffect(effectData);
            if (existing == null)
            {
                // A live effect takes the list out of snapshot mode, which stops timers on a
                // spawned identity that is not the server.
                _isPresentationSnapshot = false;
                AppliedStatusEffect created = new AppliedStatusEffect(effectData, source);
                _activeEffects.Add(created);
                _target.ApplyStatusEffect(created);
                OnEffectsChanged?.Invoke();
                UpdateProcessingState();
                return true;
            }

            // Drops every other entry that also matches, so exactly one copy remains for the stack
            // rules below.
            RemoveDuplicateMatchingEffects(effectData, existing);

            switch (effectData.stackMode)
            {
                // Reports false even when the duration was refreshed, since nothing new was added.
                case StatusEffectStackMode.IgnoreIfExists:
                    if (effectData.canRefreshDuration)
                    {
                        NotifyEffectRefreshed(existing);
                    }
                    UpdateProcessingState();
                    return false;

                case StatusEffectStackMode.Stack:
                    // A Debuff or DamageOverTime set to Stack never gains stacks; it is only
                    // refreshed, and only when refreshing is allowed.
                    if (IsNonStackingHarmfulEffect(effectData))
                    {
                        if (!effectData.canRefreshDuration)
                        {
                            UpdateProcessingState();
                            return false;
                        }

                        NotifyEffectRefreshed(existing);
                        UpdateProcessingState();
                        return true;
                    }

                    // The target sees the effect removed with its old stack count and applied
                    // again with the new one.
                    MoveEffectToEnd(existing);
                    _target.RemoveStatusEffect(existing);
                    existing.AddStack();
                    _target.ApplyStatusEffect(existing);
                    OnEffectsChanged?.Invoke();
                    UpdateProcessingState();
                    return true;

                case StatusEffectStackMode.RefreshDuration:
                // Unknown stack modes are handled as a refresh.
                default:
                    NotifyEffectRefreshed(existing);
                    UpdateProcessingState();
                    return true;
            }
        }

        /// <summary>
        /// Adds a visual-only copy from replicated progress. Timers run but periodic ticks are
        /// suppressed, and any matching entry, including an earlier copy, is removed first. No
        /// change event is raised.
        /// </summary>
        public bool TryApplyReplicatedEffect(StatusEffectProgress progress)
        {
            CacheTarget();
            if (_target == null || progress == null || !_target.IsAlive)
                return false;

            AppliedStatusEffect created = new AppliedStatusEffect(progress, suppressPeriodicTicks: true);
            if (created.Data == null)
                return false;

            created.Data.isVisualOnly = true;
            RemoveDuplicateMatchingEffects(created.Data, null);
            _isPresentationSnapshot = true;
            _activeEffects.Add(created);
            _target.ApplyStatusEffect(created);
            UpdateProcessingState();
            return true;
        }

        /// <summary>
        /// Brings the list in line with a full replicated snapshot, keyed by RuntimeId: existing
        /// entries are updated in place, missing ones are added, and entries absent from the
        /// snapshot are removed, except system effects. The presentation-suppressed flag on a
        /// PlayerStatus target is always switched back off in the finally block, even after an
        /// exception. No change event is raised.
        /// </summary>
        public void ReplacePresentationSnapshot(IEnumerable<StatusEffectProgress> progressList, bool suppressPresentation = false)
        {
            CacheTarget();
            _isPresentationSnapshot = true;
            PlayerStatus playerStatus = _target as PlayerStatus;
            if (suppressPresentation)
                playerStatus?.SetStatusEffectPresentationSuppressed(true);

            try
            {
                if (_target == null)
                {
                    ClearPresentationEffects();
                    UpdateProcessingState();
                    return;
                }

                HashSet<string> nextIds = new HashSet<string>();
                // A null list counts as empty; expired entries are skipped, so their ids are not
                // kept and the loop below removes them.
                foreach (StatusEffectProgress progress in progressList ?? Array.Empty<StatusEffectProgress>())
                {
                    if (progress == null || progress.remainingDuration <= 0f)
                        continue;

                    StatusEffectProgress visualProgress = progress.CloneForPresentation();
                    // Same key rule as StatusEffectData.RuntimeId: a blank id falls back to the
                    // name.
                    string runtimeId = string.IsNullOrWhiteSpace(visualProgress.effectId)
                        ? visualProgress.effectName
                        : visualProgress.effectId;
                    nextIds.Add(runtimeId);

                    if (TryGetEffect(runtimeId, out AppliedStatusEffect existing))
                    {
                        existing.ApplyPresentationProgress(visualProgress);
                        continue;
                    }

                    AppliedStatusEffect created = new AppliedStatusEffect(visualProgress, suppressPeriodicTicks: true);
                    _activeEffects.Add(created);
                    _target.ApplyStatusEffect(created);
                }

                // Walks backwards so RemoveAt does not skip the following entry.
                for (int i = _activeEffects.Count - 1; i >= 0; i--)
                {
                    AppliedStatusEffect existing = _activeEffects[i];
                    if (existing == null)
                        continue;
                    // System effects survive a snapshot even when it leaves them out.
                    if (existing.Data?.isSystemEffect == true)
                        continue;
                    if (nextIds.Contains(existing.RuntimeId))
                        continue;

                    _activeEffects.RemoveAt(i);
                    _target.RemoveStatusEffect(existing);
                }

                UpdateProcessingState();
            }
            finally
            {
                if (suppressPresentation)
                    playerStatus?.SetStatusEffectPresentationSuppressed(false);
            }
        }

        /// <summary>
        /// Compares RuntimeId exactly and case-sensitively; a blank id never matches.
        /// </summary>
        public bool HasEffect(string effectId)
        {
            if (string.IsNullOrWhiteSpace(effectId))
                return false;

            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].RuntimeId == effectId)
                    return true;
            }

            return false;
        }

        public bool TryGetEffect(string effectId, out AppliedStatusEffect effect)
        {
            effect = null;
            if (string.IsNullOrWhiteSpace(effectId))
                return false;

            for (int i = 0; i < _activeEffects.Count; i++)
            {
                AppliedStatusEffect candidate = _activeEffects[i];
                if (candidate.RuntimeId != effectId)
                    continue;

                effect = candidate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes only the last entry with that id and raises the change event once.
        /// </summary>
        public bool RemoveEffect(string effectId)
        {
            if (string.IsNullOrWhiteSpace(effectId))
                return false;

            CacheTarget();
            for (int i = _activeEffects.Count - 1; i >= 0; i--)
            {
                AppliedStatusEffect candidate = _activeEffects[i];
                if (candidate.RuntimeId != effectId)
                    continue;

                _activeEffects.RemoveAt(i);
                if (_target != null)
                    _target.RemoveStatusEffect(candidate);
                OnEffectsChanged?.Invoke();
                UpdateProcessingState();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes entries from the end one at a time, so the target is told about each effect in
        /// reverse order. The change event fires only if the list was non-empty.
        /// </summary>
        public void ClearEffects()
        {
            CacheTarget();
            bool hadEffects = _activeEffects.Count > 0;
            _isPresentationSnapshot = false;
            if (_target != null)
            {
                while (_activeEffects.Count > 0)
                {
                    int index = _activeEffects.Count - 1;
                    AppliedStatusEffect effect = _activeEffects[index];
                    _activeEffects.RemoveAt(index);
                    _target.RemoveStatusEffect(effect);
                }
            }
            else
            {
                _activeEffects.Clear();
            }

            if (hadEffects)
                OnEffectsChanged?.Invoke();
            UpdateProcessingState();
        }

        /// <summary>
        /// Like ClearEffects, but it keeps the snapshot flag and raises no change event.
        /// </summary>
        public void ClearPresentationEffects()
        {
            CacheTarget();
            if (_target != null)
            {
                while (_activeEffects.Count > 0)
                {
                    int index = _activeEffects.Count - 1;
                    AppliedStatusEffect effect = _activeEffects[index];
                    _activeEffects.RemoveAt(index);
                    _target.RemoveStatusEffect(effect);
                }
            }
            else
            {
                _activeEffects.Clear();
            }

            UpdateProcessingState();
        }

        /// <summary>
        /// Expired effects and system effects are left out of the saved form.
        /// </summary>
        public List<StatusEffectProgress> ExportProgress()
        {
            return _activeEffects.Where(effect => effect != null && !effect.IsExpired && !IsUnsavedSystemEffect(effect)).Select(effect => effect.ToProgress()).ToList();
        }

        /// <summary>
        /// Clears first, which raises the change event if anything was removed; the restored
        /// effects raise none. Duplicate entries in the input are all added, unlike with
        /// TryApplyEffect, and restored effects keep their periodic ticks.
        /// </summary>
        public void RestoreProgress(IEnumerable<StatusEffectProgress> progressList)
        {
            ClearEffects();
            CacheTarget();
            if (progressList == null || _target == null)
                return;

            foreach (StatusEffectProgress progress in progressList)
            {
                if (progress == null || progress.remainingDuration <= 0f)
                    continue;

                AppliedStatusEffect created = new AppliedStatusEffect(progress, suppressPeriodicTicks: false);
                _activeEffects.Add(created);
                _target.ApplyStatusEffect(created);
            }

            UpdateProcessingState();
        }

        private AppliedStatusEffect FindMatchingEffect(StatusEffectData effectData)
        {
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].Matches(effectData))
                    return _activeEffects[i];
            }

            return null;
        }

        /// <summary>
        /// A null keepEffect removes every matching entry; the target is told before each list
        /// removal.
        /// </summary>
        private void RemoveDuplicateMatchingEffects(StatusEffectData effectData, AppliedStatusEffect keepEffect)
        {
            if (effectData == null)
                return;

            for (int i = _activeEffects.Count - 1; i >= 0; i--)
            {
                AppliedStatusEffect candidate = _activeEffects[i];
                if (ReferenceEquals(candidate, keepEffect) || candidate == null || !candidate.Matches(effectData))
                    continue;

                _target?.RemoveStatusEffect(candidate);
                _activeEffects.RemoveAt(i);
            }
        }

        private static bool IsNonStackingHarmfulEffect(StatusEffectData effectData)
        {
            if (effectData == null)
                return false;

            StatusEffectType effectType = effectData.effectType;
            return effectType == StatusEffectType.Debuff
                   || effectType == StatusEffectType.DamageOverTime;
        }

        /// <summary>
        /// Marks the effects that ExportProgress skips.
        /// </summary>
        private static bool IsUnsavedSystemEffect(AppliedStatusEffect effect)
        {
            return effect?.Data != null && effect.Data.isSystemEffect;
        }

        /// <summary>
        /// Moves the effect to the end and re-applies it even when its definition forbids
        /// refreshing, in which case the duration is left unchanged.
        /// </summary>
        private void NotifyEffectRefreshed(AppliedStatusEffect effect)
        {
            if (effect == null)
                return;

            effect.RefreshDuration();
            MoveEffectToEnd(effect);

            if (_target == null)
                return;

            _target.RemoveStatusEffect(effect);
            _target.ApplyStatusEffect(effect);
            OnEffectsChanged?.Invoke();
        }

        private void MoveEffectToEnd(AppliedStatusEffect effect)
        {
            if (effect == null)
                return;

            int index = _activeEffects.IndexOf(effect);
            if (index < 0 || index == _activeEffects.Count - 1)
                return;

            _activeEffects.RemoveAt(index);
            _activeEffects.Add(effect);
        }

        /// <summary>
        /// The first component implementing the interface wins and is stored, so later calls take
        /// the fast path. If nothing is found and no behaviour was set, _target keeps its earlier
        /// value.
        /// </summary>
        private void CacheTarget()
        {
            if (_targetBehaviour != null)
            {
                _target = _targetBehaviour as IStatusEffectTarget;
                if (_target != null)
                    return;
            }

            MonoBehaviour[] behaviours = GetComponents<MonoBehaviour>();
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] is not IStatusEffectTarget target)
                    continue;

                _targetBehaviour = behaviours[i];
                _target = target;
                return;
            }
        }

        private void CacheAuthorityReferences()
        {
            if (_enemyIdentity == null)
                _enemyIdentity = GetComponent<EnemyIdentity>();
            if (_heroIdentity == null)
                _heroIdentity = GetComponent<HeroIdentity>();
        }

        private bool ShouldClearEffectsOnDisable()
        {
            return _heroIdentity == null;
        }

        /// <summary>
        /// An enemy identity that is spawned decides alone: server only, or snapshot. Otherwise
        /// timers run with no hero identity, an unspawned hero, the server, or a snapshot; a
        /// spawned hero on a client holding live effects returns false, so its timers stay frozen.
        /// </summary>
        private bool CanProcessEffects()
        {
            if (_enemyIdentity != null && _enemyIdentity.isSpawned)
                return _enemyIdentity.isServer || _isPresentationSnapshot;

            return _heroIdentity == null || !_heroIdentity.isSpawned || _heroIdentity.isServer || _isPresentationSnapshot;
        }

        /// <summary>
        /// Registration follows only whether the list has entries, not whether CanProcessEffects
        /// allows ticking.
        /// </summary>
        private void UpdateProcessingState()
        {
            if (_activeEffects != null && _activeEffects.Count > 0)
            {
                RegisterForProcessing();
                return;
            }

            UnregisterForProcessing();
        }

        /// <summary>
        /// Walks backwards so expired entries can be removed in place.
        /// </summary>
        private void ProcessEffects(float deltaTime)
        {
            if (_activeEffects.Count == 0)
                return;

            CacheTarget();
            if (_target == null || !_target.IsAlive || !CanProcessEffects())
                return;

            bool removedAny = false;
            for (int i = _activeEffects.Count - 1; i >= 0; i--)
            {
                AppliedStatusEffect effect = _activeEffects[i];
                int ticks = effect.Advance(deltaTime);
                // A long frame can fire several ticks for one effect, such as 2 ticks for 2.3 s at
                // a 1 s interval.
                for (int tickIndex = 0; tickIndex < ticks; tickIndex++)
                {
                    if (_target.IsAlive && !effect.SuppressPeriodicTicks)
                        _target.ApplyPeriodicTick(effect);
                    // If the target dies during a tick, every effect is cleared, which also
                    // unregisters this controller, and the pass stops.
                    if (!_target.IsAlive)
                    {
                        ClearEffects();
                        return;
                    }
                }

                if (!effect.IsExpired)
                    continue;

                _activeEffects.RemoveAt(i);
                _target.RemoveStatusEffect(effect);
                removedAny = true;
            }

            // Unregisters when the last effect expired.
            if (removedAny)
            {
                OnEffectsChanged?.Invoke();
                UpdateProcessingState();
            }
        }

        private void RegisterForProcessing()
        {
            if (_isRegisteredForProcessing)
                return;

            EnsureDriverExists();
            ActiveControllers.Add(this);
            _isRegisteredForProcessing = true;
        }

        private void UnregisterForProcessing()
        {
            if (!_isRegisteredForProcessing)
                return;

            ActiveControllers.Remove(this);
            _isRegisteredForProcessing = false;
        }

        /// <summary>
        /// Walks backwards and rechecks the bound because a ProcessEffects call can shrink the list
        /// by more than one entry.
        /// </summary>
        private static void TickAll(float deltaTime)
        {
            for (int i = ActiveControllers.Count - 1; i >= 0; i--)
            {
                if (i >= ActiveControllers.Count)
                    continue;

                // Destroyed Unity objects compare equal to null, so their leftover entries are
                // dropped here.
                if (ActiveControllers[i] == null)
                {
                    ActiveControllers.RemoveAt(i);
                    continue;
                }

                ActiveControllers[i].ProcessEffects(deltaTime);
            }
        }

        /// <summary>
        /// The driver object is hidden and not saved with scenes; it survives scene loads only in
        /// play mode.
        /// </summary>
        private static void EnsureDriverExists()
        {
            if (_driver != null)
                return;

            GameObject driverObject = new GameObject("[StatusEffectController.Driver]");
            if (Application.isPlaying)
                DontDestroyOnLoad(driverObject);
            driverObject.hideFlags = HideFlags.HideAndDontSave;
            _driver = driverObject.AddComponent<Driver>();
        }

        /// <summary>
        /// Its Update passes Time.deltaTime, so effect timers follow the game's time scale.
        /// </summary>
        private sealed class Driver : MonoBehaviour
        {
            private void Update()
            {
                StatusEffectController.TickAll(Time.deltaTime);
            }
        }
    }
}
