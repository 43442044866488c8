/*
 * Keeps one player's level, experience, skill points, derived combat stats, current HP/MP and
 * active status effects, and mirrors them into a PlayerStatusProgress record. Start loads that
 * record, waiting in the gameplay scene until StatusStorage reports IsInit. SettingStatus runs 0.1
 * s later, starts the regen loops and sets _isLoading so Update begins its per-frame work. Stats
 * are built in layers: UpdateStatus derives hpMax, mpMax and regen times from the base, add,
 * growth and equipment layers plus the summed character stats. UpdateAttribute then sums the
 * combat stats, applies character-stat influence and penalties, and clamps HP/MP. When a PurrNet
 * manager exists and this process is not the server, changes to vitals and progress are refused or
 * come from replicated values, and SettingsStatusSave writes runtime values back into the record
 * and asks for storage saves only where allowed.
 */
using System;
using System.Threading;
using Client.VContainer;
using NorroVel.Localizations;
using Assets.Script.Game;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Scenes;
using Cysharp.Threading.Tasks;
using Game.Locations;
using Game.Skill.Enum;
using Game.StatusEffects;
using Player.Controller;
using PurrNet;
using SaveData;
using SaveData.DataStorage;
using Server;
using Sound;
using UI.Message;
using UnityEngine;
using VContainer;
using PurrNetManager = PurrNet.NetworkManager;

/// <summary>
/// Awake falls back to GetComponent when the serialized controller field is empty, so this
/// attribute makes sure that lookup can succeed.
/// </summary>
[RequireComponent(typeof(StatusEffectController))]

public class PlayerStatus : MonoHelper, IDisposable, IStatusEffectTarget
{
    /// <summary>
    /// A null value means no HP regen loop is running. StartRegen tests for null, so at most one
    /// loop per resource runs at a time.
    /// </summary>
    private CancellationTokenSource _hpRegenCts;
    private CancellationTokenSource _mpRegenCts;
    /// <summary>
    /// One source is shared by every DelayedSettingStatus call. It is created on first use and
    /// cancelled only by Dispose.
    /// </summary>
    private CancellationTokenSource _delayedStatusCts;
    /// <summary>
    /// Set as the last step of Dispose. Async continuations check it before they touch state.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Maps the key from GetStatusEffectFxKey to the spawned FX instance. This blocks a second
    /// spawn for the same effect and lets removal find the object.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, GameObject> _activeStatusEffectFx = new System.Collections.Generic.Dictionary<string, GameObject>();
    /// <summary>
    /// Holds runtime ids whose next RemoveStatusEffect must skip the "effect finished" log. An id
    /// is removed when that removal runs, so it affects only one removal.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<string> _suppressedStatusEffectFinishLogs = new System.Collections.Generic.HashSet<string>();

    /// <summary>
    /// Seconds between storage-backed saves from the regen loops. Both loops share one timestamp,
    /// so together they request at most one full save per interval.
    /// </summary>
    private const float RegenSaveInterval = 10f;

    /// <summary>
    /// Set when a regen pass requests a full save. The HP and MP loops both read and write it.
    /// </summary>
    private double _lastRegenTimeSave;
    private double _lastRegenTime;
    private double _lastMpRegenTime;
    /// <summary>
    /// Holds the fractional regen points left after flooring, so rates slower than one point per
    /// pass still add up over several passes.
    /// </summary>
    private float _hpRegenCarry;
    private float _mpRegenCarry;
    /// <summary>
    /// Records the total amount each stat-modifier effect object actually added. Removal subtracts
    /// that recorded amount rather than a value worked out again from stats that may have changed
    /// since.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<AppliedStatusEffect, float> _appliedStatModifierValues = new System.Collections.Generic.Dictionary<AppliedStatusEffect, float>();

    [SerializeField] private StatusEffectController _statusEffectController;
    /// <summary>
    /// True while the controller replays saved effects. It suppresses FX, logs and storage saves
    /// for each replayed apply.
    /// </summary>
    private bool _isRestoringStatusEffects;
    private bool _hasLoadedBuffData;
    /// <summary>
    /// True only inside ApplyPeriodicTick. While it is set, a death in TryApplyDamage does not
    /// clear the status effects.
    /// </summary>
    private bool _isApplyingStatusEffectTick;
    /// <summary>
    /// Set during RestoreServerStatusEffects so that each restored effect does not push its own
    /// buff snapshot over the network.
    /// </summary>
    private bool _suppressStatusEffectNetworkSync;
    /// <summary>
    /// Nesting counter for SetStatusEffectPresentationSuppressed. Presentation is suppressed while
    /// it is above zero.
    /// </summary>
    private int _statusEffectPresentationSuppressDepth;
    /// <summary>
    /// Incremented in Awake and decremented, never below zero, in OnDestroy.
    /// </summary>
    public static int LiveInstanceCount { get; private set; }

    #region Flow

    /// <summary>
    /// Does nothing after Dispose or on a pure network client, because vitals there come from the
    /// server. Because of the null checks, calling it again while loops are running starts nothing
    /// new.
    /// </summary>
    public void StartRegen()
    {
        if (_disposed || IsNonAuthoritativeNetworkClient)
            return;

        if (_hpRegenCts == null)
        {
            _hpRegenCts = new CancellationTokenSource();
            // The loop is fire-and-forget. It ends only when its token is cancelled through
            // StopRegen or Dispose.
            RegenHpAsync(_hpRegenCts.Token).Forget();
        }

        if (_mpRegenCts == null)
        {
            _mpRegenCts = new CancellationTokenSource();
            RegenMpAsync(_mpRegenCts.Token).Forget();
        }
    }


    /// <summary>
    /// Cancels and clears both loops. A later StartRegen creates fresh loops, and each one stamps
    /// its own start time again.
    /// </summary>
    void StopRegen()
    {
        CancelAndDispose(ref _hpRegenCts);
        CancelAndDispose(ref _mpRegenCts);
    }

    /// <summary>
    /// The field is passed by ref so it can be set to null. A second call on the same field then
    /// does nothing, and a later StartRegen can tell that no loop is running.
    /// </summary>
    void CancelAndDispose(ref CancellationTokenSource cts)
    {
        if (cts != null)
        {
            if (!cts.IsCancellationRequested)
                cts.Cancel();

            cts.Dispose();
            cts = null;
        }
    }

    /// <summary>
    /// Wakes every 5 seconds and turns the time elapsed since the previous pass into whole HP
    /// points. Each applied gain updates the progress record and raises AuthoritativeVitalsChanged.
    /// </summary>
    private async UniTaskVoid RegenHpAsync(CancellationToken token)
    {
        // Stamping here makes the first pass count only time since this loop started, not time
        // since an earlier stopped loop.
        _lastRegenTime = TimeProvider.Now;
        try
        {
            while (!token.IsCancellationRequested)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: token);

                // TimeProvider.Now is whole Unix seconds, so deltaTime is a whole number such as 5
                // or 6. A long stall counts in full on the next pass.
                float deltaTime = (float)(TimeProvider.Now - _lastRegenTime);
                _lastRegenTime = TimeProvider.Now;

                // Falls back to the inspector value while the derived time is still zero, for
                // example before UpdateStatus has run.
                float regenTime = hpRegenTimeCal > 0 ? hpRegenTimeCal : hpRegenTime;
                // The amount is elapsed seconds divided by the regen time, floored later. With the
                // 5 s delay and a regen time of 2, that is 2.5, which becomes 2 HP. The remainder
                // is carried into the next pass and cleared on a blocked pass.
                var progress = _hpRegenCarry + 1.0f / Mathf.Max(MinRegenTime, regenTime) * deltaTime;
                // HP is only recovered while alive, out of combat and below max. The timestamp was
                // already advanced above, so time spent blocked is not refunded later.
                if (statusCal.hp <= 0 || IsRegenBlockedByCombat() || statusCal.hp >= hpMax)
                {
                    _hpRegenCarry = 0f;
                    continue;
                }

                if (statusCal.hp < hpMax)
                {
                    // Flooring keeps the fraction in _hpRegenCarry. With a carry of 0.5 and a
                    // progress of 2.5 this pass, progress is 3.0, which gives 3 HP and a carry of
                    // 0.
                    int regenAmount = Mathf.FloorToInt(progress);
                    _hpRegenCarry = progress - regenAmount;
                    if (regenAmount > 0)
                    {
                        int hpBefore = statusCal.hp;
                        // Clamped so a large elapsed time cannot push HP above hpMax.
                        statusCal.hp = Mathf.Min(hpMax, statusCal.hp + regenAmount);
                        LogVitalsTrace($"RegenHpAsync applied deltaTime={deltaTime:0.###} regenAmount={regenAmount} hp={hpBefore}->{statusCal.hp}");

                        // Requests a storage save only when RegenSaveInterval has passed since the
                        // last one. Otherwise it only refreshes the in-memory progress. Neither
                        // path sends vitals, because listeners of AuthoritativeVitalsChanged are
                        // notified right after.
                        if (TimeProvider.Now - _lastRegenTimeSave >= RegenSaveInterval)
                        {
                            _lastRegenTimeSave = TimeProvider.Now;
                            SettingsStatusSave(isNeedSave: true, syncVitals: false);
                        }
                        else
                        {
                            SettingsStatusSave(isNeedSave: false, syncVitals: false);
                        }

                        NotifyAuthoritativeVitalsChanged();
                    }
                }
            }

        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Same scheme as RegenHpAsync, with a 2-second wake-up. For example, with an MP regen time of
    /// 4 s each pass yields 0.5, so one MP arrives every second pass.
    /// </summary>
    private async UniTaskVoid RegenMpAsync(CancellationToken token)
    {
        _lastMpRegenTime = TimeProvider.Now;
        try
        {
            while (!token.IsCancellationRequested)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(2), cancellationToken: token);

                float deltaTime = (float)(TimeProvider.Now - _lastMpRegenTime);
                _lastMpRegenTime = TimeProvider.Now;

                float regenTime = mpRegenTimeCal > 0 ? mpRegenTimeCal : mpRegenTime;
                var progress = _mpRegenCarry + 1.0f / Mathf.Max(MinRegenTime, regenTime) * deltaTime;
                // The death check reads HP, not MP, so a dead player also gains no MP. Full MP or
                // an active combat block likewise discards the carry.
                if (statusCal.hp <= 0 || IsRegenBlockedByCombat() || statusCal.mp >= mpMax)
                {
                    _mpRegenCarry = 0f;
                    continue;
                }

                if (statusCal.mp < mpMax)
                {
                    int regenAmount = Mathf.FloorToInt(progress);
                    _mpRegenCarry = progress - regenAmount;
                    if (regenAmount > 0)
                    {
                        int mpBefore = statusCal.mp;
                        statusCal.mp = Mathf.Min(mpMax, statusCal.mp + regenAmount);
                        LogVitalsTrace($"RegenMpAsync applied deltaTime={deltaTime:0.###} regenAmount={regenAmount} mp={mpBefore}->{statusCal.mp}");
                        if (TimeProvider.Now - _lastRegenTimeSave >= RegenSaveInterval)
                        {
                            _lastRegenTimeSave = TimeProvider.Now;
                            SettingsStatusSave(isNeedSave: true, syncVitals: false);
                        }
                        else
                        {
                            SettingsStatusSave(isNeedSave: false, syncVitals: false);
                        }

                        NotifyAuthoritativeVitalsChanged();
                    }
                }
            }

        }
        catch (OperationCanceledException)
        {
        }

    }

    /// <summary>
    /// Waits the given delay, then runs the callback unless the shared token was cancelled or the
    /// component was disposed while waiting.
    /// </summary>
    private async UniTask DelayedSettingStatus(Action callback, float delay)
    {
        if (_delayedStatusCts == null)
        {
            _delayedStatusCts = new CancellationTokenSource();
        }

        try
        {
            await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: _delayedStatusCts.Token);
        }
        catch (OperationCanceledException)
        {
            return; // hủy thì bỏ qua callback
        }

        if (_disposed) return; // đã bị Dispose thì không chạy tiếp

        callback?.Invoke();
    }


    /// <summary>
    /// Second phase of loading, queued 0.1 s after SettingStatusLoad. It recomputes stats, refills
    /// empty vitals for a living player, enters the death state for a dead one, restores saved
    /// effects if buff data is already here, starts regen and finally sets _isLoading.
    /// </summary>
    private void SettingStatus()
    {
        // Lets Update clamp HP/MP to the maxima from this point on.
        _checkStatus = true;

        CalculateEspMax();
        CalculateStatusGrowth();
        UpdateStatus();

        bool isDead = PlayerStatusProgress.isDead;
        // A living player with a stored HP of 0 or less is refilled. For example, progress with HP
        // 0 and isDead false loads with HP equal to hpMax.
        if (!isDead && statusCal.hp <= 0)
        {
            statusCal.hp = hpMax;
        }

        // This reads the stored MP from the progress record, not statusCal.mp, so any stored MP of
        // zero or less refills to mpMax.
        if (PlayerStatusProgress.currentMp <= 0)
        {
            statusCal.mp = mpMax;
        }

        // UpdateAttribute clamps HP into 0..hpMax, so the dead case below must come after it to
        // force HP back to 0.
        UpdateAttribute(reason: "SettingStatus initial load");
        if (isDead)
        {
            statusCal.hp = 0;
            if (_heroController != null)
            {
                _heroController.EnterDeathState();
            }
        }

        // If the buff data has not arrived yet, OnBuffDataLoaded performs the restore later,
        // because _isLoading is set below.
        if (_hasLoadedBuffData)
            RestoreSavedStatusEffects();

        if (!isDead)
        {
            StartRegen();
        }

        // The default arguments write the progress and send vitals, but do not request a storage
        // save.
        SettingsStatusSave();
        // Setting this last keeps Update's level-up checks and the immediate restore in
        // OnBuffDataLoaded from running on half-loaded stats.
        _isLoading = true;
    }

    /// <summary>
    /// Only lowers vitals that exceed their maxima. It never raises them. Update calls it each
    /// frame while _checkStatus is true.
    /// </summary>
    private void CheckHpMpMax()
    {
        if (statusCal.hp > hpMax) statusCal.hp = hpMax;
        if (statusCal.mp > mpMax) statusCal.mp = mpMax;

    }

    /// <summary>
    /// Calling it again does nothing. It cancels the regen loops, the combat-block timer and any
    /// pending delayed setting. Unsubscribing from events happens in OnDestroy, not here.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        StopRegen();
        CancelAndDispose(ref _combatRegenBlockCts);
        CancelAndDispose(ref _delayedStatusCts);
        _disposed = true;
    }

    #endregion



    [Inject] public BuffProgress BuffProgress { get; set; }

    /// <summary>
    /// Alive means HP above zero. The death flag in the progress record is not read here.
    /// </summary>
    public bool IsAlive => statusCal.hp > 0;
    /// <summary>
    /// Status-effect FX are parented to this transform.
    /// </summary>
    public Transform StatusEffectAnchor => transform;
    public StatusEffectController StatusEffectController => _statusEffectController;


    /// <summary>
    /// Calls EnsureDedicatedServerProgressOwnership before anything else so that, on a dedicated
    /// server, this hero gets its own progress object. It then fills any missing serialized
    /// references from the same GameObject and subscribes to E.BaffPlayerLoaded, which
    /// DisposeStatusEffects removes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        EnsureDedicatedServerProgressOwnership();
        LiveInstanceCount++;
        if (_statusEffectController == null)
            _statusEffectController = GetComponent<StatusEffectController>();
        if (_textDamage == null)
            _textDamage = GetComponent<TextDamageSpawner>();
        if (_heroController == null)
            _heroController = GetComponent<Player.Controller.HeroController.HeroController>();
        if (_heroIdentity == null)
            _heroIdentity = GetComponent<HeroIdentity>();

        E.BaffPlayerLoaded += OnBuffDataLoaded;
    }

    /// <summary>
    /// Applies one effect. A remote proxy, meaning spawned but neither server nor owner, only shows
    /// FX. Otherwise a stat modifier changes statusAdd and stats are recomputed, then FX, the log,
    /// the exported progress and the network snapshot are updated.
    /// </summary>
    public void ApplyStatusEffect(AppliedStatusEffect effect)
    {
        if (effect?.Data == null)
            return;

        // Visual data is filled in only when it will be shown.
        if (!IsStatusEffectPresentationSuppressed)
            StatusEffectSkillResolver.HydrateVisualData(effect.Data);

        // On a remote proxy, stat changes arrive from the authoritative side, so this copy shows
        // the FX and stops.
        if (_heroIdentity != null && _heroIdentity.isSpawned && !_heroIdentity.isServer && !_heroIdentity.isOwner)
        {
            SpawnStatusEffectFx(effect);
            return;
        }

        if (effect.Data.IsStatModifier)
        {
            var statsBefore = CaptureStatsTraceSnapshot();
            // Current and max vitals are captured so a modifier on a non-resource stat does not
            // change HP or MP as a side effect of the recompute.
            CaptureVitalsSnapshot(out var hpBefore, out var mpBefore, out var hpMaxBefore, out var mpMaxBefore);
            // The value is worked out again from current base stats and stacks. RemoveStatusEffect
            // subtracts the amount recorded here.
            var value = ResolveStatModifierValue(effect);
            _appliedStatModifierValues.TryGetValue(effect, out var appliedBefore);
            // Re-applying the same effect object adds to the stored total. For example, 10 then 20
            // on a re-apply are stored as 30, and removal subtracts 30.
            _appliedStatModifierValues[effect] = appliedBefore + value;
            ApplyStatModifier(effect.Data.addAttribute, value, effect.Data.effectType);
            // traceChanges is false here because LogStatsTraceIfChanged below logs this change
            // with effect details.
            UpdateAttribute(notifyStatusUpdated: false, traceChanges: false);
            RestoreVitalsForNonResourceModifier(effect.Data.addAttribute, hpBefore, mpBefore, hpMaxBefore, mpMaxBefore);
            LogStatsTraceIfChanged(statsBefore, $"ApplyStatusEffect runtimeId={effect.RuntimeId} sourceSkillId={effect.Data.sourceSkillId} type={effect.Data.effectType} attribute={effect.Data.addAttribute} value={value:0.###} stacks={effect.Stacks}");
            E.OnUpdateStatus();
            E.OnChangePlayerStatus();
        }

        if (!IsStatusEffectPresentationSuppressed)
            SpawnStatusEffectFx(effect);

        if (!IsStatusEffectPresentationSuppressed && !effect.Data.isSystemEffect)
            GLog.I?.AddPersonalMessages(_heroIdentity, GLogMessageType.Buff, LocalizationManager.TranslateKey(LockitKey.log_mess_effect_applied), new System.Collections.Generic.List<object> { GetStatusEffectLogName(effect) }, Color.cyan);
        // While restoring, no storage save is requested, because the effects being replayed came
        // from the stored data.
        SyncStatusEffectsToProgress(requestStorageSave: !_isRestoringStatusEffects);
        if (!_suppressStatusEffectNetworkSync)
            _heroIdentity?.SyncBuffSnapshot();
        E.OnChangeBuffItem();
    }

    /// <summary>
    /// Reverses ApplyStatusEffect: it undoes the recorded stat amount, removes FX, logs the finish
    /// unless that log was suppressed, and exports and syncs the remaining effects.
    /// </summary>
    public void RemoveStatusEffect(AppliedStatusEffect effect)
    {
        if (effect?.Data == null)
            return;

        // Remote proxies only remove FX, as in ApplyStatusEffect.
        if (_heroIdentity != null && _heroIdentity.isSpawned && !_heroIdentity.isServer && !_heroIdentity.isOwner)
        {
            RemoveStatusEffectFx(effect);
            return;
        }

        if (effect.Data.IsStatModifier)
        {
            var statsBefore = CaptureStatsTraceSnapshot();
            CaptureVitalsSnapshot(out var hpBefore, out var mpBefore, out var hpMaxBefore, out var mpMaxBefore);
            // Uses the amount recorded at apply time. The value is worked out from current stats
            // only when no record exists for this effect object.
            var value = _appliedStatModifierValues.TryGetValue(effect, out var appliedValue) ? appliedValue : ResolveStatModifierValue(effect);
            _appliedStatModifierValues.Remove(effect);
            RemoveStatModifier(effect.Data.addAttribute, value, effect.Data.effectType);
            UpdateAttribute(notifyStatusUpdated: false, traceChanges: false);
            RestoreVitalsForNonResourceModifier(effect.Data.addAttribute, hpBefore, mpBefore, hpMaxBefore, mpMaxBefore);
            LogStatsTraceIfChanged(statsBefore, $"RemoveStatusEffect runtimeId={effect.RuntimeId} sourceSkillId={effect.Data.sourceSkillId} type={effect.Data.effectType} attribute={effect.Data.addAttribute} value={value:0.###} stacks={effect.Stacks}");
            E.OnUpdateStatus();
            E.OnChangePlayerStatus();

        }

        if (!IsStatusEffectPresentationSuppressed)
            RemoveStatusEffectFx(effect);
        // Remove returns true when the id was flagged, and it clears the flag either way.
        var suppressedFinishLog = _suppressedStatusEffectFinishLogs.Remove(effect.RuntimeId);
        if (!IsStatusEffectPresentationSuppressed && !effect.Data.isSystemEffect && !suppressedFinishLog)
            GLog.I?.AddPersonalMessages(_heroIdentity, GLogMessageType.Buff, LocalizationManager.TranslateKey(LockitKey.log_mess_effect_finished), new System.Collections.Generic.List<object> { GetStatusEffectLogName(effect) }, Color.cyan);
        SyncStatusEffectsToProgress(requestStorageSave: !_isRestoringStatusEffects);
        if (!_suppressStatusEffectNetworkSync)
            _heroIdentity?.SyncBuffSnapshot();
        E.OnChangeBuffItem();
    }

    /// <summary>
    /// Blank or whitespace ids are ignored.
    /// </summary>
    public void SuppressNextStatusEffectFinishLog(string runtimeId)
    {
        if (!string.IsNullOrWhiteSpace(runtimeId))
            _suppressedStatusEffectFinishLogs.Add(runtimeId);
    }

    /// <summary>
    /// Every call with true must be matched by one with false. An extra false leaves the counter at
    /// zero instead of going negative.
    /// </summary>
    public void SetStatusEffectPresentationSuppressed(bool suppressed)
    {
        if (suppressed)
            _statusEffectPresentationSuppressDepth++;
        else
            _statusEffectPresentationSuppressDepth = Mathf.Max(0, _statusEffectPresentationSuppressDepth - 1);
    }

    /// <summary>
    /// Restoring saved effects also counts as suppressed, so replayed effects stay silent.
    /// </summary>
    private bool IsStatusEffectPresentationSuppressed => _isRestoringStatusEffects || _statusEffectPresentationSuppressDepth > 0;

    /// <summary>
    /// Runs one tick of a damage-over-time or heal-over-time effect. The amount is the effect value
    /// times its stacks, with at least 1 stack counted, then made positive, floored and raised to
    /// at least 1. For example, 3.5 per stack at 2 stacks gives 7, and 0.4 gives 1.
    /// </summary>
    public void ApplyPeriodicTick(AppliedStatusEffect effect)
    {
        if (effect?.Data == null || !IsAlive)
            return;

        var effectValue = CalculateStatusEffectValue(effect.Data) * Mathf.Max(1, effect.Stacks);
        var wholeVitalValue = Mathf.Max(1, Mathf.FloorToInt(Mathf.Abs(effectValue)));
        _isApplyingStatusEffectTick = true;
        try
        {
            switch (effect.Data.effectType)
            {
                case StatusEffectType.DamageOverTime:
                    // Damage-over-time from another player is skipped while this hero stands in a
                    // peaceful zone.
                    if (effect.Source is PlayerStatus && _heroIdentity != null && PeacefulZone.Contains(_heroIdentity.transform.position))
                        break;

                    // The PvP disposition is read before damage, so the PvP registration below
                    // uses the state from before this tick.
                    var victimPvpDispositionBefore = _heroIdentity != null ? _heroIdentity.PvpDisposition : PlayerPvpDisposition.Peaceful;
                    if (effect.Source is PlayerStatus dotPlayerSource)
                        dotPlayerSource.HeroIdentity?.RegisterPvpAggression(_heroIdentity);
                    // Passing the StatusEffect source makes TryApplyDamage cap the damage so at
                    // least 1 HP remains.
                    if (TryApplyDamage(wholeVitalValue, PlayerDamageSource.StatusEffect, spawnDamageText: true) && _heroIdentity != null)
                    {
                        if (effect.Source is PlayerStatus statusEffectSource)
                            _heroIdentity.RegisterPvpDamage(statusEffectSource.HeroIdentity, statusCal.hp <= 0, victimPvpDispositionBefore);
                    }
                    break;
                case StatusEffectType.HealOverTime:
                    // Healing is clamped to hpMax and then saved and synced right away.
                    statusCal.hp = Mathf.Min(hpMax, statusCal.hp + wholeVitalValue);
                    SettingsStatusSave(isNeedSave: true, syncVitals: true);
                    break;
            }
        }
        finally
        {
            // The finally block clears the flag even if applying the tick throws.
            _isApplyingStatusEffectTick = false;
        }

        // The effect list is exported without a storage save on every tick.
        SyncStatusEffectsToProgress(false);
    }

    /// <summary>
    /// Grants an immediate resource or progress gain and returns whether the attribute was handled.
    /// A dead player or an amount of zero or less returns false. The value none is treated as HP.
    /// </summary>
    public bool ApplyInstantSupport(AddAttribute attribute, int amount)
    {
        if (!IsAlive || amount <= 0)
            return false;

        LogVitalsTrace($"ApplyInstantSupport begin attribute={attribute} amount={amount}");

        bool applied;
        switch (attribute)
        {
            case AddAttribute.hp:
            case AddAttribute.none:
                ApplyConsumableRestore(amount, 0, syncVitals: ShouldSyncInstantSupportVitals());
                applied = true;
                break;
            case AddAttribute.mp:
                ApplyConsumableRestore(0, amount, syncVitals: ShouldSyncInstantSupportVitals());
                applied = true;
                break;
            case AddAttribute.exp:
                AddExp(amount);
                applied = true;
                break;
            case AddAttribute.sp:
                AddSp(amount);
                applied = true;
                break;
            default:
                applied = false;
                break;
        }

        LogVitalsTrace($"ApplyInstantSupport end attribute={attribute} amount={amount} applied={applied}");
        return applied;
    }

    private static bool ShouldSyncInstantSupportVitals()
    {
        // Local hosted/offline play is authoritative on this client. Only a
        // separate dedicated-server role must wait for the server response.
        return PurrNetManager.main == null || PurrNetManager.main.isServer;
    }

    /// <summary>
    /// Replays saved effects from BuffProgress. It runs only in the gameplay scene and only offline
    /// or on the server, and it needs the controller and BuffProgress.
    /// </summary>
    public void RestoreSavedStatusEffects()
    {
        if (!IsGameplayScene() || _statusEffectController == null || BuffProgress == null)
            return;

        if (PurrNetManager.main != null && !PurrNetManager.main.isServer)
            return;

        // While this flag is set, each replayed apply skips FX, the log and the storage save.
        _isRestoringStatusEffects = true;
        _statusEffectController.RestoreProgress(BuffProgress.playerStatusEffects);
        _isRestoringStatusEffects = false;
        // Exports the restored list, then syncs the grade-penalty effect with the current penalty
        // level.
        SyncStatusEffectsToProgress(requestStorageSave: false);
        Game.Combat.EquipmentPenaltyStatusEffectService.SyncGradePenaltyEffect(this, gradePenaltyLevel);
        E.OnChangeBuffItem();
    }

    /// <summary>
    /// Restores effects from a given progress payload instead of the injected one. It has no scene
    /// check and also blocks per-effect network sync.
    /// </summary>
    public void RestoreServerStatusEffects(BuffProgress progress)
    {
        if (_statusEffectController == null || progress?.playerStatusEffects == null)
            return;

        if (PurrNetManager.main != null && !PurrNetManager.main.isServer)
            return;

        _isRestoringStatusEffects = true;
        _suppressStatusEffectNetworkSync = true;
        // The try/finally clears both flags even when the restore throws, so later applies behave
        // normally.
        try
        {
            _statusEffectController.RestoreProgress(progress.playerStatusEffects);
        }
        finally
        {
            _isRestoringStatusEffects = false;
            _suppressStatusEffectNetworkSync = false;
        }
        SyncStatusEffectsToProgress(requestStorageSave: false);
        E.OnChangeBuffItem();
    }

    public void SaveStatusEffectsSnapshot(bool requestStorageSave)
    {
        SyncStatusEffectsToProgress(requestStorageSave);
    }

    /// <summary>
    /// Does nothing when no effects are active, so no "cleared" message is logged for an empty
    /// list. After clearing, it requests a storage save.
    /// </summary>
    public void ClearStatusEffectsOnDeath()
    {
        if (_statusEffectController == null || _statusEffectController.ActiveEffects.Count == 0)
            return;

        _statusEffectController.ClearEffects();
        if (!IsStatusEffectPresentationSuppressed)
            GLog.I?.AddPersonalMessages(_heroIdentity, GLogMessageType.Buff, LocalizationManager.TranslateKey(LockitKey.log_mess_buffs_cleared_on_death), Color.yellow);
        SyncStatusEffectsToProgress(requestStorageSave: true);
        E.OnChangeBuffItem();
    }

    /// <summary>
    /// Only removes the buff-loaded handler that Awake added.
    /// </summary>
    public void DisposeStatusEffects()
    {
        if (E != null)
            E.BaffPlayerLoaded -= OnBuffDataLoaded;
    }

    /// <summary>
    /// Runs only when the application pauses. The snapshot skips the hero-identity storage path,
    /// and E.OnSaveBuffItem is called directly.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus || _disposed)
            return;
        SaveStatusEffectsSnapshot(false);
        E.OnSaveBuffItem();
    }

    private void OnApplicationQuit()
    {
        if (_disposed)
            return;

        SaveStatusEffectsSnapshot(false);
        E.OnSaveBuffItem();
    }

    /// <summary>
    /// If loading has already finished, the restore runs now. Otherwise SettingStatus runs it when
    /// it reaches that step.
    /// </summary>
    private void OnBuffDataLoaded()
    {
        _hasLoadedBuffData = true;
        if (_isLoading)
            RestoreSavedStatusEffects();
    }

    /// <summary>
    /// Overwrites BuffProgress.playerStatusEffects with the controller's export. This runs only
    /// offline or on the server, and a storage save, when requested, goes through the hero identity
    /// and then E.OnSaveBuffItem.
    /// </summary>
    private void SyncStatusEffectsToProgress(bool requestStorageSave)
    {
        if (BuffProgress == null || _statusEffectController == null)
            return;

        if (PurrNetManager.main != null && !PurrNetManager.main.isServer)
            return;

        BuffProgress.playerStatusEffects = _statusEffectController.ExportProgress();
        if (requestStorageSave)
        {
            _heroIdentity?.TrySaveAuthoritativeBuffs(BuffProgress.playerStatusEffects);
            E.OnSaveBuffItem();
        }
    }

    private void ApplyStatModifier(AddAttribute attribute, float magnitude, StatusEffectType effectType)
    {
        // A debuff always subtracts, whatever the sign of its magnitude. Integer stats take the
        // floor of the magnitude with the sign applied, so +2.5 adds 2 and -2.5 adds -2. Float
        // stats take the exact value.
        var sign = effectType == StatusEffectType.Debuff ? -1 : 1;
        var absoluteMagnitude = Mathf.Abs(magnitude);
        var signedMagnitude = sign * absoluteMagnitude;
        var whole = sign * Mathf.FloorToInt(absoluteMagnitude);

        // Attributes with no case here, such as exp or sp, leave statusAdd unchanged.
        switch (attribute)
        {
            case AddAttribute.hp:
                statusAdd.hp += whole;
                break;
            case AddAttribute.mp:
                statusAdd.mp += whole;
                break;
            case AddAttribute.atk:
                statusAdd.atk += whole;
                break;
            case AddAttribute.def:
                statusAdd.def += whole;
                break;
            case AddAttribute.accuracy:
                statusAdd.accuracy += whole;
                break;
            case AddAttribute.evasion:
                statusAdd.evasion += whole;
                break;
            case AddAttribute.criticalRate:
                statusAdd.criticalRate += signedMagnitude;
                break;
            case AddAttribute.atkSpd:
                statusAdd.atkSpd += signedMagnitude;
                break;
            case AddAttribute.atkRange:
                statusAdd.atkRange += signedMagnitude;
                break;
            case AddAttribute.moveSpd:
                statusAdd.movespd += signedMagnitude;
                break;
            case AddAttribute.expRate:
                statusAdd.expRate += signedMagnitude;
                break;
        }
    }

    /// <summary>
    /// Uses the effect name first, then its id, then its effect type, and "Unknown" when there is
    /// no data.
    /// </summary>
    private static string GetStatusEffectLogName(AppliedStatusEffect effect)
    {
        if (!string.IsNullOrWhiteSpace(effect?.Data?.effectName))
            return effect.Data.effectName;
        if (!string.IsNullOrWhiteSpace(effect?.Data?.effectId))
            return effect.Data.effectId;
        return effect?.Data == null ? "Unknown" : effect.Data.effectType.ToString();
    }

    /// <summary>
    /// Applies the magnitude with the opposite effect type. Removing a Debuff of 5 adds 5 back, and
    /// removing any other type subtracts. Both directions floor the absolute value, so an integer
    /// change of +2.5 is undone by exactly -2.
    /// </summary>
    private void RemoveStatModifier(AddAttribute attribute, float magnitude, StatusEffectType effectType)
    {
        var inverseEffectType = effectType == StatusEffectType.Debuff ? StatusEffectType.Buff : StatusEffectType.Debuff;
        ApplyStatModifier(attribute, magnitude, inverseEffectType);
    }

    private void CaptureVitalsSnapshot(out int currentHp, out int currentMp, out int currentHpMax, out int currentMpMax)
    {
        currentHp = statusCal.hp;
        currentMp = statusCal.mp;
        currentHpMax = hpMax;
        currentMpMax = mpMax;
    }

    /// <summary>
    /// For any attribute other than HP or MP, it puts current HP/MP back to their values from
    /// before the recompute. Each maximum is kept at least as large as both its old maximum and the
    /// restored current value. For example, hpMax 200 before and 190 after, with HP 195, keeps
    /// hpMax at 200 and HP at 195.
    /// </summary>
    private void RestoreVitalsForNonResourceModifier(AddAttribute attribute, int hpBefore, int mpBefore, int hpMaxBefore, int mpMaxBefore)
    {
        if (attribute == AddAttribute.hp || attribute == AddAttribute.mp)
            return;

        hpMax = Mathf.Max(hpMax, hpMaxBefore, hpBefore);
        mpMax = Mathf.Max(mpMax, mpMaxBefore, mpBefore);
        statusCal.hp = hpBefore;
        statusCal.mp = mpBefore;
    }

    /// <summary>
    /// None maps to HP. Absolute returns the raw magnitude. Percentage scales the raw base stat, so
    /// a magnitude of 10 on a base atk of 50 gives 5. Any other value type falls back to the
    /// magnitude.
    /// </summary>
    private float CalculateStatusEffectValue(StatusEffectData effectData)
    {
        var attribute = effectData.addAttribute == AddAttribute.none ? AddAttribute.hp : effectData.addAttribute;
        var baseValue = GetStatusEffectBaseValue(attribute);
        switch (effectData.valueSkillType)
        {
            case ValueSkillType.Absolute:
                return effectData.magnitude;
            case ValueSkillType.Percentage:
                return baseValue * (effectData.magnitude / 100f);
            default:
                return effectData.magnitude;
        }
    }

    /// <summary>
    /// Returns 0 without data. Stacks below 1 count as 1.
    /// </summary>
    private float ResolveStatModifierValue(AppliedStatusEffect effect)
    {
        if (effect?.Data == null)
            return 0f;

        return CalculateStatusEffectValue(effect.Data) * Mathf.Max(1, effect.Stacks);
    }

    /// <summary>
    /// Base values come from the raw status layer, not from derived stats. Accuracy and evasion
    /// share one base computed from level and dex. Any attribute not listed, such as expRate,
    /// yields 0, so a percentage of it is 0.
    /// </summary>
    private float GetStatusEffectBaseValue(AddAttribute attribute)
    {
        return attribute switch
        {
            AddAttribute.hp => status.hp,
            AddAttribute.mp => status.mp,
            AddAttribute.atk => status.atk,
            AddAttribute.def => status.def,
            AddAttribute.accuracy => Game.Combat.CombatAccuracyBalance.CalculatePlayerBaseStat(status.lv, characterStatsCal.dex),
            AddAttribute.evasion => Game.Combat.CombatAccuracyBalance.CalculatePlayerBaseStat(status.lv, characterStatsCal.dex),
            AddAttribute.criticalRate => status.criticalRate,
            AddAttribute.atkSpd => status.atkSpd,
            AddAttribute.atkRange => status.atkRange,
            AddAttribute.moveSpd => status.movespd,
            _ => 0f,
        };
    }

    /// <summary>
    /// Spawns at most one FX per key. A tracked instance that Unity has destroyed no longer
    /// compares as non-null, so a new one can be spawned.
    /// </summary>
    private void SpawnStatusEffectFx(AppliedStatusEffect effect)
    {
        var fxData = effect?.Data;
        if (IsStatusEffectPresentationSuppressed || fxData?.applyFx == null)
            return;

        var runtimeId = GetStatusEffectFxKey(effect);
        if (!string.IsNullOrWhiteSpace(runtimeId) && _activeStatusEffectFx.TryGetValue(runtimeId, out var existing) && existing != null)
            return;

        // The FX is parented to StatusEffectAnchor with zeroed local position and rotation, so it
        // follows the player.
        var fx = UnityProxy.Instantiate(fxData.applyFx, StatusEffectAnchor);
        fx.transform.localPosition = Vector3.zero;
        fx.transform.localRotation = Quaternion.identity;
        if (!string.IsNullOrWhiteSpace(runtimeId))
            _activeStatusEffectFx[runtimeId] = fx;
    }

    /// <summary>
    /// Destroys the tracked instance if it still exists and always drops the key.
    /// </summary>
    private void RemoveStatusEffectFx(AppliedStatusEffect effect)
    {
        var runtimeId = GetStatusEffectFxKey(effect);
        if (string.IsNullOrWhiteSpace(runtimeId) || !_activeStatusEffectFx.TryGetValue(runtimeId, out var fx))
            return;

        if (fx != null)
            UnityProxy.Destroy(fx);

        _activeStatusEffectFx.Remove(runtimeId);
    }

    /// <summary>
    /// Falls back to a key built from the source instance id, the source skill id (0 when missing)
    /// and the effect type. Effects that share all three share one FX entry.
    /// </summary>
    private static string GetStatusEffectFxKey(AppliedStatusEffect effect)
    {
        if (effect == null)
            return string.Empty;

        if (!string.IsNullOrWhiteSpace(effect.RuntimeId))
            return effect.RuntimeId;

        return $"StatusEffectFx_{effect.SourceInstanceId}_{effect.Data?.sourceSkillId ?? 0}_{effect.Data?.effectType}";
    }

    #region Variable

    [Inject] public Navigation.NavigationService NavigationService { get; set; }
    [Inject] public PlayerStatusProgress PlayerStatusProgress { get; set; }
    [Inject] public StatusStorage StatusStorage { get; set; }
    public HeroIdentity HeroIdentity => _heroIdentity;

    /// <summary>
    /// This defaults to on, but stat traces also require PlayerStatsTraceEnabled.
    /// </summary>
    [SerializeField] private bool _traceStatChanges = true;
    public bool TraceStatChanges => _traceStatChanges;
    /// <summary>
    /// Defaults to off, which silences LogVitalsTrace and LogProgressTrace.
    /// </summary>
    [SerializeField] private bool _traceVitalsChanges;
    public bool TraceVitalsChanges => _traceVitalsChanges;
    /// <summary>
    /// True only for a pure client. A host counts as server, so it is authoritative like offline
    /// play.
    /// </summary>
    private bool IsNonAuthoritativeNetworkClient =>
        PurrNetManager.main != null &&
        PurrNetManager.main.isClient &&
        !PurrNetManager.main.isServer;

    /// <summary>
    /// Raised by the regen loops after each applied HP or MP gain.
    /// </summary>
    public event Action AuthoritativeVitalsChanged;
    /// <summary>
    /// Invoked with true when a combat regen block begins and with false when it ends.
    /// </summary>
    public event Action<bool> CombatRegenBlockedChanged;
    /// <summary>
    /// Invoked by ResetEnvironmentDamageTracking with this instance.
    /// </summary>
    internal event Action<PlayerStatus> EnvironmentDamageTrackingReset;

    private const string EnvironmentDamageTraceEnvironmentVariable = "WOH_ENVIRONMENT_DAMAGE_TRACE";
    private const string EnvironmentDamageTraceLogKey = "[EnvironmentDamageTrace]";

    /// <summary>
    /// This is constant true, so environment-damage and lethal-hit traces are always logged.
    /// </summary>
    internal static readonly bool EnvironmentDamageTraceEnabled = true;

    /// <summary>
    /// Experience needed for the next level, from CalculateEspMax. It is 0 at maximum level.
    /// </summary>
    [HideInInspector]
    public float expMax;

    /// <summary>
    /// Recomputed by UpdateStatus. CreateLobbySnapshot and RestoreVitalsForNonResourceModifier can
    /// also overwrite it.
    /// </summary>
    [HideInInspector]
    public int hpMax;

    [HideInInspector]
    public int mpMax;

    [HideInInspector]
    public int hpCurrent;

    [HideInInspector]
    public int mpCurrent;


    [SerializeField] private TextDamageSpawner _textDamage;

    [SerializeField] private Player.Controller.HeroController.HeroController _heroController;
    [SerializeField] private HeroIdentity _heroIdentity;
    /// <summary>
    /// A flag that blocks damage until cleared, used together with the timed window below.
    /// </summary>
    private bool _isRespawnDamageBlocked;
    /// <summary>
    /// End of the timed respawn protection, compared with Time.realtimeSinceStartup.
    /// </summary>
    private float _respawnDamageProtectionUntil;

    //Trạng thái phạt
    public bool isPenalty;
    public bool isWeaponTypePenalty;
    public bool isGradePenalty;
    /// <summary>
    /// Level cap. At or above it, experience and expMax are kept at zero.
    /// </summary>
    public int maxLv = 99;
    /// <summary>
    /// Set only through SetPenaltyStates, after clamping.
    /// </summary>
    public int gradePenaltyLevel;


    //Thồi gian hồi máu
    public float hpRegenTime;
    public float mpRegenTime;
    /// <summary>
    /// Derived in UpdateStatus. The regen loops treat a regen time as seconds per point, so 2 means
    /// one HP every 2 seconds.
    /// </summary>
    [HideInInspector]
    public float hpRegenTimeCal;
    [HideInInspector]
    public float mpRegenTimeCal;


    //Kinh nghiệm qui đổi
    public float multipleExp;
    /// <summary>
    /// startExp and multipleExp feed CalculateEspMax: expMax = round(startExp × level^difficulty ×
    /// multipleExp).
    /// </summary>
    public int pointPerLv;
    public int startExp;

    //Các loại tính toán
    public Attribute status;
    public SubAttribute statusAdd;
    public SumAttribute statusCal;
    public SumEquip statusEquip;
    public StatusGrowth statusGrowth;
    public StatusGrowth growthSetting;
    public SpAttribute spAttribute;
    /// <summary>
    /// Character stat layers, summed into characterStatsCal by RecalculateCharacterStats.
    /// </summary>
    public CharacterStats characterBaseStats = CharacterStats.CreateHumanFighter();
    public CharacterStats characterStatsAdd = new CharacterStats();
    public CharacterStats characterStatsEquip = new CharacterStats();
    public CharacterStats characterStatsPassive = new CharacterStats();
    public CharacterStats characterStatsTattoo = new CharacterStats();
    public CharacterStats characterStatsCal = new CharacterStats();
    /// <summary>
    /// Reference values and per-point factors for CalculateStatModifier.
    /// </summary>
    public CharacterStatInfluence characterStatInfluence = new CharacterStatInfluence();

    /// <summary>
    /// Set at the end of SettingStatus. It gates Update and the immediate restore in
    /// OnBuffDataLoaded.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// While true, Update clamps vitals. UpdateAttribute clears it during its recompute and sets it
    /// again afterwards.
    /// </summary>
    private bool _checkStatus;
    /// <summary>
    /// Stops InitializeStatusAsync from loading a second time after Start has already loaded.
    /// </summary>
    private bool _isStatusInitialized;

    /// <summary>
    /// Used only when NavigationService was not injected.
    /// </summary>
    private const string GameSceneName = "GameScene";
    /// <summary>
    /// Lower bound on regen times, which keeps the division in the regen rate finite.
    /// </summary>
    private const float MinRegenTime = 0.1f;
    /// <summary>
    /// Lower bound for both the per-point factor and the resulting modifier.
    /// </summary>
    private const float MinCharacterStatModifier = 0.01f;
    private const float StatTraceFloatTolerance = 0.001f;
    private const bool PlayerStatsTraceEnabled = false;
    /// <summary>
    /// Set once this hero owns a separate progress object on a dedicated server.
    /// </summary>
    private bool _ownsDedicatedServerProgress;
    /// <summary>
    /// Stays false until server progress has been loaded. Until then SettingsStatusSave does not
    /// persist, so the default progress object cannot overwrite stored data.
    /// </summary>
    private bool _hasAuthoritativeServerProgress;
    /// <summary>
    /// In whole Unix seconds from TimeProvider.
    /// </summary>
    private double _lastCombatResourceUseTime;
    private CancellationTokenSource _combatRegenBlockCts;
    private Vector3 _lastSavedPosition;

    private static double CombatRegenLockDurationSeconds => 10.0;

    #endregion

    #region Unity Events

    /// <summary>
    /// Outside the gameplay scene, loading happens right away. Inside it, loading waits for
    /// StatusStorage. Either way SettingStatus follows 0.1 s later.
    /// </summary>
    private void Start()
    {
        //Tính toán lại chỉ số khi kill quái
        E.KillEnemy += OnChangeStatusByKillEnemy;

        if (!IsGameplayScene())
        {
            SettingStatusLoad();
            DelayedSettingStatus(SettingStatus, 0.1f).Forget();
            _isStatusInitialized = true;
            return;
        }

        InitializeStatusAsync().Forget();
    }

    /// <summary>
    /// With NavigationService injected, the static CurrentSceneType decides. Otherwise the active
    /// scene name is compared ordinally with GameSceneName.
    /// </summary>
    private bool IsGameplayScene()
    {
        if (NavigationService != null)
            return Navigation.NavigationService.CurrentSceneType == Assets.Scripts.Navigation.Scenes.SceneType.Game;

        return string.Equals(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, GameSceneName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Waits until storage is initialized or the component is disposed, cancelled with the destroy
    /// token. It then loads once, unless disposed, storage is missing, or loading already ran.
    /// </summary>
    private async UniTaskVoid InitializeStatusAsync()
    {
        await UniTask.WaitUntil(
            () => _disposed || (StatusStorage != null && StatusStorage.IsInit),
            cancellationToken: this.GetCancellationTokenOnDestroy());

        if (_disposed || StatusStorage == null || _isStatusInitialized)
            return;

        SettingStatusLoad();
        DelayedSettingStatus(SettingStatus, 0.1f).Forget();
        _isStatusInitialized = true;
    }

    /// <summary>
    /// Before loading finishes, nothing runs here. Afterwards it checks for pending level-ups each
    /// frame with the default presentation and sync, clamps vitals while allowed, and stops regen
    /// whenever HP is zero.
    /// </summary>
    private void Update()
    {
        if (!_isLoading)
            return;

        UpdateExp();

        if (_checkStatus)
            CheckHpMpMax();

        if (statusCal.hp <= 0)
            StopRegen();
    }



    #endregion

    #region Logic game

    /// <summary>
    /// Adds experience on the authoritative side only. UpdateExp handles any level-ups, which
    /// already saved and synced vitals, so the final save sends vitals only when no level-up
    /// happened.
    /// </summary>
    public void AddExp(int exp)
    {
        if (exp <= 0)
            return;
        if (IsNonAuthoritativeNetworkClient)
        {
            LogVitalsTrace($"AddExp rejectedNonAuthoritativeClient amount={exp}");
            return;
        }

        LogVitalsTrace($"AddExp begin amount={exp}");
        status.exp += exp;
        var leveledUp = UpdateExp(playLevelUpPresentation: true, syncLevelUpVitals: true);
        UpdateStatus();

        GLog.I?.AddPersonalMessages(_heroIdentity, GLogMessageType.Reward, LocalizationManager.TranslateKey(LockitKey.log_mess_reward_exp), new System.Collections.Generic.List<object> { exp }, Color.white);

        LogCurrentStatsTrace($"AddExp amount={exp} leveledUp={leveledUp}");
        LogVitalsTrace($"AddExp end amount={exp} leveledUp={leveledUp}");
        SettingsStatusSave(isNeedSave: true, syncVitals: !leveledUp);
    }

    /// <summary>
    /// Adds skill points the same way. UpdateExp still runs, so any experience already enough for a
    /// level is applied here.
    /// </summary>
    public void AddSp(int sp)
    {
        if (sp <= 0)
            return;
        if (IsNonAuthoritativeNetworkClient)
        {
            LogVitalsTrace($"AddSp rejectedNonAuthoritativeClient amount={sp}");
            return;
        }

        LogVitalsTrace($"AddSp begin amount={sp}");
        status.sp += sp;

        var leveledUp = UpdateExp(playLevelUpPresentation: true, syncLevelUpVitals: true);
        UpdateStatus();

        GLog.I?.AddPersonalMessages(_heroIdentity, GLogMessageType.Reward, LocalizationManager.TranslateKey(LockitKey.log_mess_reward_sp), new System.Collections.Generic.List<object> { sp }, Color.white);

        LogCurrentStatsTrace($"AddSp amount={sp} leveledUp={leveledUp}");
        LogVitalsTrace($"AddSp end amount={sp} leveledUp={leveledUp}");
        SettingsStatusSave(isNeedSave: true, syncVitals: !leveledUp);
    }

    /// <summary>
    /// With no network manager or hero identity, the grant is applied locally. Otherwise it goes to
    /// the hero identity as a request.
    /// </summary>
    private void RequestDebugProgressGrant(int exp, int sp)
    {
        if (exp <= 0 && sp <= 0)
            return;

        if (PurrNetManager.main == null || _heroIdentity == null)
        {
            ApplyProgressReward(exp, sp, playLevelUpPresentation: true, syncLevelUpVitals: true, syncFinalVitals: true, "DebugProgressGrant offline");
            return;
        }

        _heroIdentity.RequestDebugProgressGrant(exp, sp);
    }

    #endregion

    #region Attribute Management

    /// <summary>
    /// Wrapper that reports the damage source as Unknown.
    /// </summary>
    public void GetDamagePlace(int sizeDamage, bool spawnDamageText = true)
    {
        TryApplyDamage(sizeDamage, PlayerDamageSource.Unknown, spawnDamageText);
    }

    /// <summary>
    /// Applies damage on the authoritative side and returns whether any was applied. It refuses
    /// zero or negative damage, dead players, pure clients, player damage inside a peaceful zone
    /// and respawn protection. Applied damage blocks regen for CombatRegenLockDurationSeconds,
    /// interrupts escape casts, handles death, and saves with vitals sync.
    /// </summary>
    public bool TryApplyDamage(int damage, PlayerDamageSource source, bool spawnDamageText = true)
    {
        // Traces environment hits and any hit big enough to kill.
        var traceReceivedDamage = EnvironmentDamageTraceEnabled &&
                                  (source == PlayerDamageSource.Environment || (statusCal != null && statusCal.hp > 0 && damage >= statusCal.hp));
        if (traceReceivedDamage)
            LogEnvironmentDamageTrace($"damage.begin source={source} requestedDamage={damage}");
        if (damage <= 0 ||
            statusCal == null ||
            statusCal.hp <= 0 ||
            IsNonAuthoritativeNetworkClient ||
            (source == PlayerDamageSource.Player &&
             _heroIdentity != null &&
             PeacefulZone.Contains(_heroIdentity.transform.position)) ||
            IsRespawnDamageBlocked())
        {
            if (traceReceivedDamage)
                LogEnvironmentDamageTrace($"damage.rejected source={source} requestedDamage={damage} respawnBlocked={IsRespawnDamageBlocked()}");
            return false;
        }

        if (source == PlayerDamageSource.StatusEffect)
        {
            // Status-effect damage leaves at least 1 HP. With HP 10 and damage 25, 9 is applied.
            // With HP 1, the damage becomes 0 and the call returns false.
            damage = Mathf.Min(damage, statusCal.hp - 1);
            if (damage == 0)
                return false;
        }

        if (spawnDamageText)
            SpawnStatusDamageText(damage);
        // Every applied hit counts as combat use, which restarts the regen block.
        RegisterCombatResourceUse();

        var wasAlive = statusCal.hp > 0;
        statusCal.hp = Mathf.Max(0, statusCal.hp - damage);
        // A spawned networked hero interrupts the escape cast through its identity. Otherwise only
        // the controller's escape presentation is interrupted.
        if (_heroIdentity != null && _heroIdentity.isSpawned)
            _heroIdentity.InterruptEscapeCastOnDamage();
        else if (_heroController != null)
            _heroController.InterruptEscapeScrollPresentation();

        if (statusCal.hp == 0)
        {
            // The death statistic is recorded only on the server.
            if (wasAlive && _heroIdentity != null && PurrNetManager.main != null && PurrNetManager.main.isServer)
                _heroIdentity.RegisterServerDeathStatistic();
            // Effects are kept when the death comes from inside a periodic tick.
            if (!_isApplyingStatusEffectTick)
                ClearStatusEffectsOnDeath();
            StopRegen();
            if (_heroController != null)
                _heroController.EnterDeathState();
        }

        // Only the server pushes vitals to clients here. The save below also sends vitals, which
        // SyncConsumableVitalsToServerIfNeeded again limits to the server.
        if (_heroIdentity != null && PurrNetManager.main != null && PurrNetManager.main.isServer)
            _heroIdentity.SyncVitals(statusCal.hp, statusCal.mp);

        if (traceReceivedDamage || statusCal.hp == 0)
            LogEnvironmentDamageTrace($"damage.applied source={source} appliedDamage={damage} died={statusCal.hp == 0}");

        SettingsStatusSave(true, true);
        return true;
    }

    internal void LogEnvironmentDamageTrace(string stage)
    {
        if (!EnvironmentDamageTraceEnabled)
            return;

        var networkState = PurrNetManager.main == null
            ? "offline"
            : $"server={PurrNetManager.main.isServer} client={PurrNetManager.main.isClient}";
        // Logs location -1 when no progress record is injected.
        var location = (LocationsType)(PlayerStatusProgress != null ? (int)PlayerStatusProgress.currentLocation : -1);
        Debug.Log(
            $"{EnvironmentDamageTraceLogKey} stage={stage} player={name} instanceId={GetInstanceID()} {networkState} location={location} position={transform.position} hpMp={statusCal?.hp ?? 0}/{hpMax}:{statusCal?.mp ?? 0}/{mpMax}",
            this);
    }

    internal void SetRespawnDamageBlocked(bool blocked)
    {
        _isRespawnDamageBlocked = blocked;
    }

    internal void ResetEnvironmentDamageTracking()
    {
        EnvironmentDamageTrackingReset?.Invoke(this);
    }

    /// <summary>
    /// Only extends the window, never shortens it. At real time 100 with protection until 105,
    /// granting 3 s keeps 105.
    /// </summary>
    internal void GrantRespawnDamageProtection(float durationSeconds)
    {
        if (durationSeconds <= 0f)
            return;

        _respawnDamageProtectionUntil = Mathf.Max(
            _respawnDamageProtectionUntil,
            Time.realtimeSinceStartup + durationSeconds);
    }

    private bool IsRespawnDamageBlocked()
    {
        return _isRespawnDamageBlocked || Time.realtimeSinceStartup < _respawnDamageProtectionUntil;
    }

    /// <summary>
    /// Takes HP and MP from the server as they are, without clamping. Only the owner, or offline
    /// play, registers combat use and persists the values. A death clears effects and stops regen.
    /// Each path raises E.OnChangePlayerStatus once, either through SettingsStatusSave or directly
    /// for remote proxies.
    /// </summary>
    public void ApplyReplicatedVitals(int currentHp, int currentMp)
    {
        var hpBefore = statusCal.hp;
        var tookDamage = currentHp < hpBefore;
        if (currentHp < hpBefore)
        {
            Debug.Log(
                $"[PlayerVitalsClient] damage.received player={name} playerId={GetInstanceID()} " +
                $"hp={hpBefore}->{currentHp} realtime={Time.realtimeSinceStartup:F3} " +
                $"utc={DateTime.UtcNow:O} frame={Time.frameCount}",
                this);
        }
        statusCal.hp = currentHp;
        statusCal.mp = currentMp;

        var handledVitalsSave = false;
        if (tookDamage && ShouldPersistLocalStatus())
            RegisterCombatResourceUse();

        if (currentHp <= 0)
        {
            ClearStatusEffectsOnDeath();
            StopRegen();
            if (_heroController != null)
                _heroController.EnterDeathState();
            if (ShouldPersistLocalStatus())
            {
                // A death is saved to storage. Other updates only refresh the in-memory progress.
                SettingsStatusSave(isNeedSave: true, syncVitals: false);
                handledVitalsSave = true;
            }
        }

        if (!handledVitalsSave && ShouldPersistLocalStatus())
        {
            SettingsStatusSave(isNeedSave: false, syncVitals: false);
            handledVitalsSave = true;
        }

        if (!handledVitalsSave)
            E?.OnChangePlayerStatus();
    }

    /// <summary>
    /// Builds lobby display data by recomputing on this component, so level, experience, SP levels,
    /// equipment and maxima on this instance change as a side effect. Initial progress shows full
    /// vitals. Otherwise stored maxima replace computed ones and current vitals are clamped, with
    /// zeros refilled unless dead.
    /// </summary>
    public HeroStatusSnapshot CreateLobbySnapshot(PlayerStatusProgress progress, SumEquip equipment = null)
    {
        // Levels of zero or less show as 1, and higher levels are capped at maxLv.
        var level = progress != null && progress.playerLevel > 0
            ? Mathf.Clamp(progress.playerLevel, 1, maxLv)
            : 1;
        var exp = progress != null ? Mathf.Max(0, progress.currentExp) : 0;
        var sp = progress != null ? Mathf.Max(0, progress.currentSp) : 0;

        status.lv = level;
        status.exp = exp;
        status.sp = sp;
        if (progress != null)
        {
            spAttribute.levelAtk = progress.levelAtk;
            spAttribute.levelDef = progress.levelDef;
            spAttribute.levelAccuracy = progress.levelAccuracy;
            spAttribute.levelEvasion = progress.levelEvasion;
            spAttribute.levelCriticalRate = progress.levelCriticalRate;
            spAttribute.levelAttackSpeed = progress.levelAttackSpeed;
            spAttribute.levelAttackRange = progress.levelAttackRange;
            spAttribute.levelMoveSpeed = progress.levelMoveSpeed;
        }
        ApplyLobbyEquipmentSnapshot(equipment);
        CalculateEspMax();
        CalculateStatusGrowth();
        UpdateAttribute(notifyStatusUpdated: false, reason: "LobbySnapshot", traceChanges: false);

        int vitalHpMax;
        int vitalMpMax;
        if (progress == null || IsInitialLobbyProgress(progress))
        {
            vitalHpMax = hpMax;
            vitalMpMax = mpMax;
        }
        else
        {
            if (progress.currentHpMax > 0)
                hpMax = progress.currentHpMax;
            if (progress.currentMpMax > 0)
                mpMax = progress.currentMpMax;
            if (progress.currentExpMax > 0f)
                expMax = progress.currentExpMax;

            vitalHpMax = progress.isDead ? 0 : Mathf.Clamp(progress.currentHp, 0, hpMax);
            vitalMpMax = Mathf.Clamp(progress.currentMp, 0, mpMax);
            if (!progress.isDead && vitalHpMax <= 0)
                vitalHpMax = hpMax;
            if (vitalMpMax <= 0)
                vitalMpMax = mpMax;
        }

        // For example, 30 experience with an expMax of 120 gives 0.25. At max level expMax is 0,
        // which gives 0.
        var expProgressNormalized = expMax > 0f ? Mathf.Clamp01(status.exp / expMax) : 0f;
        var gameplay = characterStatsCal ?? characterBaseStats;
        var attack = statusCal?.atk ?? 0;
        var defense = statusCal?.def ?? 0;
        var accuracy = statusCal?.accuracy ?? 0;
        var evasion = statusCal?.evasion ?? 0;
        var criticalRate = statusCal?.criticalRate ?? 0f;
        var attackSpeed = statusCal?.atkSpd ?? 0f;
        var attackRange = statusCal?.atkRange ?? 0f;
        var moveSpeed = statusCal?.movespd ?? 0f;
        var snapshotEquipment = statusEquip;
        // The last eight values are each stat minus its equipment part, for display without gear.
        return new HeroStatusSnapshot(
            true,
            level,
            vitalHpMax,
            hpMax,
            vitalMpMax,
            mpMax,
            expProgressNormalized,
            sp,
            gameplay?.str ?? 0,
            gameplay?.dex ?? 0,
            gameplay?.con ?? 0,
            gameplay?.intelligence ?? 0,
            gameplay?.wit ?? 0,
            gameplay?.men ?? 0,
            attack,
            defense,
            accuracy,
            evasion,
            criticalRate,
            attackSpeed,
            attackRange,
            moveSpeed,
            attack - (snapshotEquipment?.atk ?? 0),
            defense - (snapshotEquipment?.def ?? 0),
            accuracy - (snapshotEquipment?.accuracy ?? 0),
            evasion - (snapshotEquipment?.evasion ?? 0),
            criticalRate - (snapshotEquipment?.criticalRate ?? 0f),
            attackSpeed - (snapshotEquipment?.atkSpd ?? 0f),
            attackRange - (snapshotEquipment?.atkRange ?? 0f),
            moveSpeed - (snapshotEquipment?.movespd ?? 0f));
    }

    /// <summary>
    /// Copies each equipment field into statusEquip. It skips the copy when either side is null.
    /// </summary>
    private void ApplyLobbyEquipmentSnapshot(SumEquip equipment)
    {
        if (equipment == null || statusEquip == null)
            return;

        statusEquip.atk = equipment.atk;
        statusEquip.atkSpd = equipment.atkSpd;
        statusEquip.criticalRate = equipment.criticalRate;
        statusEquip.def = equipment.def;
        statusEquip.evasion = equipment.evasion;
        statusEquip.hp = equipment.hp;
        statusEquip.movespd = equipment.movespd;
        statusEquip.mp = equipment.mp;
        statusEquip.accuracy = equipment.accuracy;
        statusEquip.atkRange = equipment.atkRange;
    }

    /// <summary>
    /// Progress counts as initial when nothing shows play: level 1, no experience, no SP, not dead,
    /// no combat time, position at the origin and no skills. In that case it is initial when all
    /// three stored maxima are empty, or when MP is full and HP is positive but below its maximum.
    /// </summary>
    private static bool IsInitialLobbyProgress(PlayerStatusProgress progress)
    {
        if (progress == null)
            return true;

        if (progress.playerLevel > 1 ||
            progress.currentExp > 0 ||
            progress.currentSp > 0 ||
            progress.isDead ||
            progress.lastCombatResourceUseTime > 0d ||
            progress.positionX != 0 ||
            progress.positionY != 0 ||
            progress.positionZ != 0 ||
            (progress.skillLevels != null && progress.skillLevels.Count > 0) ||
            (progress.learnedSkillIds != null && progress.learnedSkillIds.Count > 0))
        {
            return false;
        }

        if (progress.currentHpMax <= 0 && progress.currentMpMax <= 0 && progress.currentExpMax <= 0f)
            return true;

        return progress.currentHpMax > 0 &&
               progress.currentMpMax > 0 &&
               progress.currentMp == progress.currentMpMax &&
               progress.currentHp > 0 &&
               progress.currentHp < progress.currentHpMax;
    }

    /// <summary>
    /// True offline, or for the owning hero when networked.
    /// </summary>
    private bool ShouldPersistLocalStatus()
    {
        if (PurrNetManager.main == null)
            return true;

        return _heroIdentity != null && _heroIdentity.isOwner;
    }

    public void SyncLocalVitalsToServerIfNeeded()
    {
        SyncConsumableVitalsToServerIfNeeded();
    }

    /// <summary>
    /// Adds the given amounts, which may be negative, clamped to 0..max, and does nothing when dead
    /// or both are zero. Growth and status are recomputed first so the clamp uses current maxima.
    /// </summary>
    public void ApplyConsumableRestore(int hpRestore, int mpRestore, bool syncVitals = true)
    {
        if (!IsAlive || (hpRestore == 0 && mpRestore == 0))
            return;

        CalculateStatusGrowth();
        UpdateStatus();
        statusCal.hp = Mathf.Clamp(statusCal.hp + hpRestore, 0, hpMax);
        statusCal.mp = Mathf.Clamp(statusCal.mp + mpRestore, 0, mpMax);
        UpdateAttribute(traceChanges: false);
        // syncVitals is false here because the optional sync below follows.
        SettingsStatusSave(isNeedSave: true, syncVitals: false);
        if (syncVitals)
            SyncConsumableVitalsToServerIfNeeded();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Only the server pushes vitals. A client does nothing here.
    /// </summary>
    private void SyncConsumableVitalsToServerIfNeeded()
    {
        if (_heroIdentity == null || PurrNetManager.main == null)
            return;

        if (PurrNetManager.main.isServer)
        {
            _heroIdentity.SyncVitals(statusCal.hp, statusCal.mp);
        }
    }

    /// <summary>
    /// The server pushes vitals. The owning client asks the server to apply the level-up instead.
    /// </summary>
    private void SyncLevelUpVitalsToServerIfNeeded()
    {
        if (_heroIdentity == null || PurrNetManager.main == null)
            return;

        if (PurrNetManager.main.isServer)
        {
            _heroIdentity.SyncVitals(statusCal.hp, statusCal.mp);
        }
        else if (PurrNetManager.main.isClient && _heroIdentity.isOwner)
        {
            _heroIdentity.RequestLevelUpApply();
        }
    }

    private void SpawnStatusDamageText(int sizeDamage)
    {
        if (_textDamage == null)
            return;

        _textDamage.SpawnDamage(Color.red, sizeDamage.ToString(), transform);
    }

    /// <summary>
    /// Sums the HP and MP layers and scales them by the con and men modifiers. For example, base HP
    /// 200 with con 3 above the reference at 1.05 per point gives 200 × 1.157625, floored to 231.
    /// hpMax is at least 1 and mpMax at least 0. Regen times are divided by the stat modifier, so
    /// higher stats shorten them.
    /// </summary>
    private void UpdateStatus()
    {
        RecalculateCharacterStats();
        var baseHp = status.hp + statusAdd.hp + statusGrowth.hp + statusEquip.hp;
        var baseMp = status.mp + statusAdd.mp + statusGrowth.mp + statusEquip.mp;

        var hpModifier = CalculateStatModifier(
            characterStatsCal.con,
            characterStatInfluence.referenceCon,
            characterStatInfluence.hpModifierPerCon);
        var mpModifier = CalculateStatModifier(
            characterStatsCal.men,
            characterStatInfluence.referenceMen,
            characterStatInfluence.mpModifierPerMen);

        hpMax = Mathf.Max(1, Mathf.FloorToInt(baseHp * hpModifier));
        mpMax = Mathf.Max(0, Mathf.FloorToInt(baseMp * mpModifier));

        hpRegenTimeCal = CalculateRegenTime(
            hpRegenTime,
            characterStatsCal.con,
            characterStatInfluence.referenceCon,
            characterStatInfluence.hpRegenModifierPerCon);
        mpRegenTimeCal = CalculateRegenTime(
            mpRegenTime,
            characterStatsCal.men,
            characterStatInfluence.referenceMen,
            characterStatInfluence.mpRegenModifierPerMen);
    }

    /// <summary>
    /// Rebuilt from base each call, so layers never build up across recomputes.
    /// </summary>
    private void RecalculateCharacterStats()
    {
        EnsureCharacterStatsLayer();
        characterStatsCal.CopyFrom(characterBaseStats);
        characterStatsCal.Add(characterStatsAdd);
        characterStatsCal.Add(characterStatsEquip);
        characterStatsCal.Add(characterStatsPassive);
        characterStatsCal.Add(characterStatsTattoo);
    }

    private void EnsureCharacterStatsLayer()
    {
        if (characterBaseStats == null)
            characterBaseStats = new CharacterStats();
        if (characterStatsAdd == null)
            characterStatsAdd = new CharacterStats();
        if (characterStatsEquip == null)
            characterStatsEquip = new CharacterStats();
        if (characterStatsPassive == null)
            characterStatsPassive = new CharacterStats();
        if (characterStatsTattoo == null)
            characterStatsTattoo = new CharacterStats();
        if (characterStatsCal == null)
            characterStatsCal = new CharacterStats();
        if (characterStatInfluence == null)
            characterStatInfluence = new CharacterStatInfluence();
    }

    /// <summary>
    /// Returns the per-point factor raised to the difference from the reference. With 1.02 per
    /// point and 5 points below the reference, the result is about 0.906. A factor below 1 reverses
    /// the direction, and both the factor and the result are floored at 0.01.
    /// </summary>
    private float CalculateStatModifier(int currentValue, int referenceValue, float modifierPerPoint)
    {
        var safeModifierPerPoint = Mathf.Max(MinCharacterStatModifier, modifierPerPoint);
        return Mathf.Max(MinCharacterStatModifier, Mathf.Pow(safeModifierPerPoint, currentValue - referenceValue));
    }

    /// <summary>
    /// For example, a base of 10 s with a modifier of 1.25 gives 8 s, and the result never drops
    /// below MinRegenTime.
    /// </summary>
    private float CalculateRegenTime(float baseRegenTime, int characterStatValue, int referenceValue, float regenModifierPerPoint)
    {
        var statModifier = CalculateStatModifier(characterStatValue, referenceValue, regenModifierPerPoint);
        return Mathf.Max(MinRegenTime, baseRegenTime / statModifier);
    }

    /// <summary>
    /// Each level maps to (level + 89) / 100 relative to the reference level. Level 11 against
    /// reference 1 gives 1.00 / 0.90, about 1.111. Levels below 1 count as 1.
    /// </summary>
    private float CalculateLevelModifier()
    {
        var currentLevel = (Mathf.Max(1, status.lv) + 89f) / 100f;
        var referenceLevel = (Mathf.Max(1, characterStatInfluence.referenceLevel) + 89f) / 100f;
        return currentLevel / referenceLevel;
    }

    /// <summary>
    /// Runs after the layer sums in UpdateAttribute. Attack scales by str and level, defense by
    /// level, and attack speed, critical rate and move speed by dex. Accuracy, evasion and range
    /// are left unchanged.
    /// </summary>
    private void ApplyCharacterStatInfluence()
    {
        var physicalAttackModifier = CalculateStatModifier(characterStatsCal.str, characterStatInfluence.referenceStr, characterStatInfluence.physicalAttackModifierPerStr);
        var levelModifier = CalculateLevelModifier();
        var attackSpeedModifier = CalculateStatModifier(characterStatsCal.dex, characterStatInfluence.referenceDex, characterStatInfluence.attackSpeedModifierPerDex);
        var criticalRateModifier = CalculateStatModifier(characterStatsCal.dex, characterStatInfluence.referenceDex, characterStatInfluence.physicalCriticalRateModifierPerDex);
        var moveSpeedModifier = CalculateStatModifier(characterStatsCal.dex, characterStatInfluence.referenceDex, characterStatInfluence.moveSpeedModifierPerDex);

        statusCal.atk = Mathf.Max(0, Mathf.FloorToInt(statusCal.atk * physicalAttackModifier * levelModifier));
        statusCal.def = Mathf.Max(0, Mathf.FloorToInt(statusCal.def * levelModifier));
        statusCal.atkSpd = Mathf.Max(0.01f, statusCal.atkSpd * attackSpeedModifier);
        statusCal.criticalRate = Mathf.Max(0f, statusCal.criticalRate * criticalRateModifier);
        statusCal.movespd = Mathf.Max(0f, statusCal.movespd * moveSpeedModifier);
    }

    public PlayerStatsTraceSnapshot CaptureStatsTraceSnapshot()
    {
        return new PlayerStatsTraceSnapshot(
            status.lv,
            statusCal.atk,
            statusCal.def,
            statusCal.accuracy,
            statusCal.evasion,
            statusCal.criticalRate,
            statusCal.atkSpd,
            statusCal.atkRange,
            statusCal.movespd);
    }

    /// <summary>
    /// With PlayerStatsTraceEnabled false this returns at once. Otherwise it logs a full snapshot
    /// rather than a diff.
    /// </summary>
    public void LogCurrentStatsTrace(string reason)
    {
        if (!PlayerStatsTraceEnabled || !_traceStatChanges)
            return;

        Debug.Log(BuildStatsTraceMessage(reason, CaptureStatsTraceSnapshot(), CaptureStatsTraceSnapshot(), false), this);
    }

    /// <summary>
    /// Logs vitals, experience and the HP/MP contribution of each layer, only when
    /// _traceVitalsChanges is on.
    /// </summary>
    public void LogVitalsTrace(string reason)
    {
        if (!_traceVitalsChanges)
            return;

        var networkState = PurrNetManager.main == null
            ? "offline"
            : $"server={PurrNetManager.main.isServer} client={PurrNetManager.main.isClient}";
        Debug.Log($"[PlayerVitalsTrace] {reason} {networkState} lv={status?.lv ?? 0} exp={status?.exp ?? 0}/{expMax:0.###} sp={status?.sp ?? 0} hp={statusCal?.hp ?? 0}/{hpMax} mp={statusCal?.mp ?? 0}/{mpMax} baseHpMp={FormatHpMp(status)} addHpMp={FormatHpMp(statusAdd)} growthHpMp={FormatHpMp(statusGrowth)} equipHpMp={FormatHpMp(statusEquip)}", this);
    }

    private void LogProgressTrace(string reason, PlayerStatusProgress progress)
    {
        if (!_traceVitalsChanges || progress == null)
            return;

        var networkState = PurrNetManager.main == null
            ? "offline"
            : $"server={PurrNetManager.main.isServer} client={PurrNetManager.main.isClient}";
        Debug.Log($"[PlayerProgressTrace] {reason} {networkState} progressLv={progress.playerLevel} progressExp={progress.currentExp}/{progress.currentExpMax:0.###} progressSp={progress.currentSp} progressHp={progress.currentHp}/{progress.currentHpMax} progressMp={progress.currentMp}/{progress.currentMpMax} isDead={progress.isDead} lastHpRegen={progress.lastHpRegenTime:0.###} lastMpRegen={progress.lastMpRegenTime:0.###} lastCombat={progress.lastCombatResourceUseTime:0.###} position=({progress.positionX:0.###},{progress.positionY:0.###},{progress.positionZ:0.###})", this);
    }

    private static string FormatHpMp(Attribute value) => value != null ? $"{value.hp}/{value.mp}" : "null";
    private static string FormatHpMp(SubAttribute value) => value != null ? $"{value.hp}/{value.mp}" : "null";
    private static string FormatHpMp(SumAttribute value) => value != null ? $"{value.hp}/{value.mp}" : "null";
    private static string FormatHpMp(StatusGrowth value) => value != null ? $"{value.hp}/{value.mp}" : "null";
    private static string FormatHpMp(SumEquip value) => value != null ? $"{value.hp}/{value.mp}" : "null";

    /// <summary>
    /// Logs only when some traced stat differs from the snapshot taken before the change, with the
    /// same gate as above.
    /// </summary>
    public void LogStatsTraceIfChanged(PlayerStatsTraceSnapshot before, string reason)
    {
        if (!PlayerStatsTraceEnabled || !_traceStatChanges)
            return;

        var after = CaptureStatsTraceSnapshot();
        if (!after.HasDifferentValues(before))
            return;

        Debug.Log(BuildStatsTraceMessage(reason, before, after, true), this);
    }

    /// <summary>
    /// Adds scene, network and hero state, either the diff or a snapshot, every stat layer and the
    /// penalty flags, so a logged change can be traced to its inputs.
    /// </summary>
    private string BuildStatsTraceMessage(string reason, PlayerStatsTraceSnapshot before, PlayerStatsTraceSnapshot after, bool includeDiff)
    {
        var networkState = PurrNetManager.main == null
            ? "offline"
            : $"server={PurrNetManager.main.isServer} client={PurrNetManager.main.isClient}";
        var heroState = _heroIdentity == null
            ? "heroIdentity=null"
            : $"isOwner={_heroIdentity.isOwner} isServer={_heroIdentity.isServer} spawned={_heroIdentity.isSpawned}";

        return "[PlayerStatsTrace]"
            + " reason=" + reason
            + " scene=" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name
            + " net=(" + networkState + ")"
            + " hero=(" + heroState + ")"
            + " " + (includeDiff ? "diff=" + BuildStatsDiff(before, after) : "snapshot=" + after.Format())
            + " " + "formula=base(" + FormatAttribute(status) + ")"
            + " add(" + FormatSubAttribute(statusAdd) + ")"
            + " growth(" + FormatStatusGrowth(statusGrowth) + ")"
            + " equip(" + FormatSumEquip(statusEquip) + ")"
            + " sp(" + FormatSpAttribute(spAttribute) + ")"
            + " character(base=" + FormatCharacterStats(characterBaseStats) + " add=" + FormatCharacterStats(characterStatsAdd) + " equip=" + FormatCharacterStats(characterStatsEquip) + " passive=" + FormatCharacterStats(characterStatsPassive) + " tattoo=" + FormatCharacterStats(characterStatsTattoo) + " cal=" + FormatCharacterStats(characterStatsCal) + ")"
            + " " + $"penalty(any={isPenalty} weaponType={isWeaponTypePenalty} grade={isGradePenalty}:{gradePenaltyLevel})";
    }

    /// <summary>
    /// Lists only the changed fields, or "none".
    /// </summary>
    private static string BuildStatsDiff(PlayerStatsTraceSnapshot before, PlayerStatsTraceSnapshot after)
    {
        var sb = new System.Text.StringBuilder(192);
        AppendChanged(sb, "lv", before.Level, after.Level);
        AppendChanged(sb, "atk", before.Atk, after.Atk);
        AppendChanged(sb, "def", before.Def, after.Def);
        AppendChanged(sb, "accuracy", before.Accuracy, after.Accuracy);
        AppendChanged(sb, "evasion", before.Evasion, after.Evasion);
        AppendChanged(sb, "criticalRate", before.CriticalRate, after.CriticalRate);
        AppendChanged(sb, "atkSpd", before.AtkSpd, after.AtkSpd);
        AppendChanged(sb, "atkRange", before.AtkRange, after.AtkRange);
        AppendChanged(sb, "moveSpd", before.MoveSpd, after.MoveSpd);

        return sb.Length > 0 ? sb.ToString() : "none";
    }

    private static void AppendChanged(System.Text.StringBuilder builder, string name, int before, int after)
    {
        if (before == after)
            return;
        AppendSeparator(builder);
        builder.Append(name).Append(':').Append(before).Append("->").Append(after);
    }

    /// <summary>
    /// Float changes of 0.001 or less are not listed, which matches HasDifferentValues.
    /// </summary>
    private static void AppendChanged(System.Text.StringBuilder builder, string name, float before, float after)
    {
        if (Mathf.Abs(before - after) <= StatTraceFloatTolerance)
            return;
        AppendSeparator(builder);
        builder.Append(name).Append(':').Append(before.ToString("0.###")).Append("->").Append(after.ToString("0.###"));
    }

    private static void AppendSeparator(System.Text.StringBuilder builder)
    {
        if (builder.Length > 0)
            builder.Append(", ");
    }

    private static string FormatAttribute(Attribute value)
    {
        return value != null
            ? $"lv={value.lv} atk={value.atk} def={value.def} acc={value.accuracy} eva={value.evasion} crit={value.criticalRate:0.###} atkSpd={value.atkSpd:0.###} atkRange={value.atkRange:0.###} move={value.movespd:0.###} exp={value.exp} sp={value.sp}"
            : "null";
    }

    private static string FormatSubAttribute(SubAttribute value)
    {
        return value != null
            ? $"atk={value.atk} def={value.def} acc={value.accuracy} eva={value.evasion} crit={value.criticalRate:0.###} atkSpd={value.atkSpd:0.###} atkRange={value.atkRange:0.###} move={value.movespd:0.###} expRate={value.expRate:0.###}"
            : "null";
    }

    private static string FormatStatusGrowth(StatusGrowth value)
    {
        return value != null
            ? $"atk={value.atk} def={value.def} acc={value.accuracy} eva={value.evasion} crit={value.criticalRate:0.###} atkSpd={value.atkSpd:0.###} atkRange={value.atkRange:0.###} move={value.movespd:0.###}"
            : "null";
    }

    private static string FormatSumEquip(SumEquip value)
    {
        return value != null
            ? $"atk={value.atk} def={value.def} acc={value.accuracy} eva={value.evasion} crit={value.criticalRate:0.###} atkSpd={value.atkSpd:0.###} atkRange={value.atkRange:0.###} move={value.movespd:0.###}"
            : "null";
    }

    private static string FormatSpAttribute(SpAttribute value)
    {
        return value != null
            ? $"atk={value.levelAtk}x{value.baseAtkForLevel} def={value.levelDef}x{value.baseDefForLevel} acc={value.levelAccuracy}x{value.baseAccuracyForLevel} eva={value.levelEvasion}x{value.baseEvasionForLevel} crit={value.levelCriticalRate}x{value.baseCriticalRateForLevel} atkSpd={value.levelAttackSpeed}x{value.baseAttackSpeedForLevel} atkRange={value.levelAttackRange}x{value.baseAttackRangeForLevel} move={value.levelMoveSpeed}x{value.baseMoveSpeedForLevel}"
            : "null";
    }

    private static string FormatCharacterStats(CharacterStats value)
    {
        return value != null
            ? $"str={value.str} dex={value.dex} con={value.con} int={value.intelligence} wit={value.wit} men={value.men}"
            : "null";
    }

    /// <summary>
    /// Applies every level the current experience pays for and returns whether any was gained. For
    /// example, with an expMax of 100, experience 250 at level 1 becomes level 2 with 150 left,
    /// then level 3 if the new requirement is 150 or less. On a level-up, growth and attributes are
    /// recomputed, HP and MP refill, progress is written, and level-up vitals are synced if asked.
    /// </summary>
    private bool UpdateExp(bool playLevelUpPresentation = true, bool syncLevelUpVitals = true)
    {
        if (status.lv >= maxLv)
        {
            status.exp = 0;
            expMax = 0f;
            return false;
        }

        var leveled = false;
        // An expMax of zero or less, such as after loading, is recomputed before the loop.
        if (expMax < 1f)
            CalculateEspMax();

        while (status.lv < maxLv)
        {
            // The requirement is rounded and at least 1, so the loop always makes progress.
            var levelNeedExpFloor = Mathf.Max(1, Mathf.RoundToInt(expMax));

            if (status.exp < levelNeedExpFloor)
                break;

            status.exp -= levelNeedExpFloor;
            status.lv += 1;
            leveled = true;

            // At the cap, expMax is not recomputed. The block below clears it.
            if (status.lv < maxLv)
                CalculateEspMax();
        }

        if (!leveled)
            return false;

        if (playLevelUpPresentation)
            PlayLevelUpPresentation();
        if (status.lv >= maxLv)
        {
            status.exp = 0;
            expMax = 0f;
        }
        CalculateStatusGrowth();
        UpdateAttribute(notifyStatusUpdated: true, reason: "LevelUp");

        // A level-up refills both vitals to the new maxima.
        statusCal.hp = hpMax;
        statusCal.mp = mpMax;

        SettingsStatusSave(isNeedSave: true, syncVitals: false);
        if (syncLevelUpVitals)
            SyncLevelUpVitalsToServerIfNeeded();
        return true;
    }

    /// <summary>
    /// Server-side level-up with no presentation and no second level-up sync. It returns false when
    /// experience was not enough.
    /// </summary>
    public bool ApplyPendingLevelUpOnServer()
    {
        if (!UpdateExp(playLevelUpPresentation: false, syncLevelUpVitals: false))
            return false;

        SettingsStatusSave(isNeedSave: true, syncVitals: false);
        LogCurrentStatsTrace("RequestLevelUpApply server");
        return true;
    }

    /// <summary>
    /// Removes experience and returns how much was actually taken. Current-level experience is used
    /// first, then levels drop one at a time, each time losing from the lower level's recomputed
    /// requirement. For example, level 5 with 20 experience and a loss of 70 ends at level 4 with
    /// 100 − 50 = 50 if level 4 needs 100. At level 1 the leftover is not applied.
    /// </summary>
    public int ApplyExperiencePenalty(int requestedExpLoss)
    {
        if (requestedExpLoss <= 0 || status.lv <= 0)
            return 0;

        var appliedExpLoss = 0;
        var currentLevelExp = Mathf.Max(0, status.exp);
        if (currentLevelExp >= requestedExpLoss)
        {
            status.exp = currentLevelExp - requestedExpLoss;
            return requestedExpLoss;
        }

        var remainingExpLoss = requestedExpLoss - currentLevelExp;
        status.exp = 0;

        var leveledDown = false;
        if (status.lv >= maxLv)
            expMax = 0f;
        else if (expMax < 1f)
            CalculateEspMax();

        // Stops at level 1, so the returned amount can be less than requested.
        while (remainingExpLoss > 0 && status.lv > 1)
        {
            status.lv--;
            leveledDown = true;
            CalculateEspMax();

            var previousRequiredExp = Mathf.Max(1, Mathf.RoundToInt(expMax));
            var lossAtLevel = Mathf.Min(previousRequiredExp, remainingExpLoss);
            status.exp = previousRequiredExp - lossAtLevel;
            remainingExpLoss -= lossAtLevel;
        }

        if (leveledDown)
        {
            CalculateStatusGrowth();
            UpdateAttribute(notifyStatusUpdated: true, reason: "ExperiencePenalty");
        }

        appliedExpLoss = requestedExpLoss - remainingExpLoss;
        return appliedExpLoss;
    }

    /// <summary>
    /// Mirrors a level and experience sent after death, clamped, and recomputes growth and
    /// attributes.
    /// </summary>
    public void ApplyReplicatedDeathProgression(int playerLevel, int currentExp)
    {
        status.lv = Mathf.Clamp(playerLevel, 1, maxLv);
        status.exp = Mathf.Max(0, currentExp);

        if (status.lv >= maxLv)
        {
            status.exp = 0;
            expMax = 0f;
        }
        else
        {
            CalculateEspMax();
        }

        CalculateStatusGrowth();
        UpdateAttribute(notifyStatusUpdated: true, reason: "DeathProgression");
    }

    /// <summary>
    /// Recomputes every derived stat from the layers and clamps HP/MP to the new maxima. Accuracy
    /// and evasion use a shared base from level and dex plus clamped equipment totals, with no
    /// growth or raw status part. Weapon-type and grade penalties are applied last, after
    /// character-stat influence.
    /// </summary>
    public void UpdateAttribute(bool notifyStatusUpdated = true, string reason = null, bool traceChanges = true, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
    {
        var statsBefore = CaptureStatsTraceSnapshot();
        _checkStatus = false;

        UpdateStatus();

        // Clamped after UpdateStatus so vitals match maxima that may have just shrunk.
        statusCal.hp = Mathf.Clamp(statusCal.hp, 0, hpMax);
        statusCal.mp = Mathf.Clamp(statusCal.mp, 0, mpMax);
        statusCal.atk = status.atk + statusAdd.atk + statusGrowth.atk + statusEquip.atk + spAttribute.levelAtk * spAttribute.baseAtkForLevel;
        statusCal.def = status.def + statusAdd.def + statusGrowth.def + statusEquip.def + spAttribute.levelDef * spAttribute.baseDefForLevel;
        var playerAccuracyBase = Game.Combat.CombatAccuracyBalance.CalculatePlayerBaseStat(status.lv, characterStatsCal.dex);
        var playerEquipAccuracy = Game.Combat.CombatAccuracyBalance.ClampEquipmentTotal(statusEquip.accuracy);
        var playerEquipEvasion = Game.Combat.CombatAccuracyBalance.ClampEquipmentTotal(statusEquip.evasion);
        statusCal.accuracy = playerAccuracyBase + statusAdd.accuracy + playerEquipAccuracy + spAttribute.levelAccuracy * spAttribute.baseAccuracyForLevel;
        statusCal.evasion = playerAccuracyBase + statusAdd.evasion + playerEquipEvasion + spAttribute.levelEvasion * spAttribute.baseEvasionForLevel;
        statusCal.criticalRate = status.criticalRate + statusAdd.criticalRate + statusGrowth.criticalRate + statusEquip.criticalRate + spAttribute.levelCriticalRate * spAttribute.baseCriticalRateForLevel;
        statusCal.atkSpd = status.atkSpd + statusAdd.atkSpd + statusGrowth.atkSpd + statusEquip.atkSpd + spAttribute.levelAttackSpeed * spAttribute.baseAttackSpeedForLevel;
        statusCal.atkRange = status.atkRange + statusAdd.atkRange + statusGrowth.atkRange + statusEquip.atkRange + spAttribute.levelAttackRange * spAttribute.baseAttackRangeForLevel;
        statusCal.movespd = status.movespd + statusAdd.movespd + statusGrowth.movespd + statusEquip.movespd + spAttribute.levelMoveSpeed * spAttribute.baseMoveSpeedForLevel;
        ApplyCharacterStatInfluence();

        if (isWeaponTypePenalty)
            Game.Combat.EquipmentPenaltyCalculator.ApplyWeaponTypePenalty(statusCal);
        if (isGradePenalty)
            Game.Combat.EquipmentPenaltyCalculator.ApplyGradePenalty(statusCal, gradePenaltyLevel);

        if (notifyStatusUpdated)
            E.OnUpdateStatus();

        _checkStatus = true;

        if (traceChanges)
            LogStatsTraceIfChanged(statsBefore, reason ?? caller ?? "UpdateAttribute");
    }

    /// <summary>
    /// Uses reflection over StatusGrowth's public fields. Each int or float field is first set to
    /// zero, then to (level − 1) × the matching positive setting. For example, level 5 with an HP
    /// setting of 12 gives 48. Non-positive settings leave the field at zero.
    /// </summary>
    private void CalculateStatusGrowth()
    {
        foreach (var field in typeof(StatusGrowth).GetFields())
        {
            if (field.FieldType == typeof(int))
                field.SetValue(statusGrowth, 0);
            else if (field.FieldType == typeof(float))
                field.SetValue(statusGrowth, 0f);
        }

        foreach (var field in typeof(StatusGrowth).GetFields())
        {
            var settingValue = field.GetValue(growthSetting);
            var levelsGained = Mathf.Max(0, status.lv - 1);
            if (settingValue is int intValue && intValue > 0)
            {
                field.SetValue(statusGrowth, levelsGained * intValue);
                continue;
            }

            if (settingValue is float floatValue && floatValue > 0f)
                field.SetValue(statusGrowth, levelsGained * floatValue);
        }
    }

    /// <summary>
    /// First loading phase: copies level, vitals, experience, SP and SP upgrade levels from
    /// progress into the runtime layers, then recomputes. A dead record forces HP to 0. In the
    /// gameplay scene vitals are pushed, which only the server does, and the owner or an offline
    /// player gets a position-load call.
    /// </summary>
    private void SettingStatusLoad()
    {
        LogProgressTrace("SettingStatusLoad raw progress", PlayerStatusProgress);
        status.lv = PlayerStatusProgress.playerLevel;
        statusCal.hp = PlayerStatusProgress.currentHp;
        statusCal.mp = PlayerStatusProgress.currentMp;
        _lastCombatResourceUseTime = PlayerStatusProgress.lastCombatResourceUseTime;
        // Restarts the combat regen timer from the stored time and notifies listeners of the
        // current blocked state.
        ScheduleCombatRegenBlockRefresh(true);
        status.exp = PlayerStatusProgress.currentExp;
        status.sp = PlayerStatusProgress.currentSp;
        spAttribute.levelAtk = PlayerStatusProgress.levelAtk;
        spAttribute.levelDef = PlayerStatusProgress.levelDef;
        spAttribute.levelAccuracy = PlayerStatusProgress.levelAccuracy;
        spAttribute.levelEvasion = PlayerStatusProgress.levelEvasion;
        spAttribute.levelCriticalRate = PlayerStatusProgress.levelCriticalRate;
        spAttribute.levelAttackSpeed = PlayerStatusProgress.levelAttackSpeed;
        spAttribute.levelAttackRange = PlayerStatusProgress.levelAttackRange;
        spAttribute.levelMoveSpeed = PlayerStatusProgress.levelMoveSpeed;

        _checkStatus = true;

        CalculateEspMax();
        CalculateStatusGrowth();
        UpdateStatus();

        //Cập nhật status
        UpdateAttribute(reason: "SettingStatusLoad progress");
        LogVitalsTrace("SettingStatusLoad after attributes");

        if (PlayerStatusProgress.isDead)
        {
            statusCal.hp = 0;
            LogVitalsTrace("SettingStatusLoad loaded dead");
        }

        LogVitalsTrace("SettingStatusLoad final before sync");
        if (IsGameplayScene())
            SyncLocalVitalsToServerIfNeeded();
        if (ShouldPersistLocalStatus())
            E.OnLoadPlayerPosition(PlayerStatusProgress.CurrentPosition);
    }

    /// <summary>
    /// Adds regen points for time passed since the stored regen timestamps. Time does not count
    /// before the combat lock, measured from the last combat use, has ended. One point is added per
    /// regen time × 5 seconds. For example, an HP regen time of 2 gives 1 HP per 10 s, so 100 s
    /// adds 10 HP, capped at hpMax.
    /// </summary>
    private void RestoreHpMpRegenFromLastTime()
    {
        var now = TimeProvider.Now;
        var combatRegenLockedUntil = Math.Max(_lastCombatResourceUseTime + CombatRegenLockDurationSeconds, 0d);
        var safeHpRegenTime = hpRegenTimeCal > 0f
            ? hpRegenTimeCal
            : hpRegenTime;
        var safeMpRegenTime = mpRegenTimeCal > 0f
            ? mpRegenTimeCal
            : mpRegenTime;
        var hpRegenStart = System.Math.Max(PlayerStatusProgress.lastHpRegenTime, combatRegenLockedUntil);
        var hpTicks = (int)((now - hpRegenStart) / (Mathf.Max(MinRegenTime, safeHpRegenTime) * 5f));
        var hpBefore = statusCal.hp;
        if (hpTicks > 0)
            statusCal.hp = Mathf.Min(statusCal.hp + hpTicks, hpMax);

        var mpRegenStart = System.Math.Max(PlayerStatusProgress.lastMpRegenTime, combatRegenLockedUntil);
        var mpTicks = (int)((now - mpRegenStart) / (Mathf.Max(MinRegenTime, safeMpRegenTime) * 5f));
        var mpBefore = statusCal.mp;
        if (mpTicks > 0)
            statusCal.mp = Mathf.Min(statusCal.mp + mpTicks, mpMax);

        if (_traceVitalsChanges)
        {
            Debug.Log(
                $"[PlayerVitalsTrace] RestoreHpMpRegenFromLastTime now={now:0.###} regenAllowedFrom={combatRegenLockedUntil:0.###} lastHpStart={hpRegenStart:0.###} hpTicks={hpTicks} hp={hpBefore}->{statusCal.hp}/{hpMax} safeHpRegenTime={safeHpRegenTime:0.###} lastMpStart={mpRegenStart:0.###} mpTicks={mpTicks} mp={mpBefore}->{statusCal.mp}/{mpMax} safeMpRegenTime={safeMpRegenTime:0.###}",
                this);
        }
    }

    /// <summary>
    /// Only runs with no network manager. Experience comes from GameHelper.CalculateFinalExp and is
    /// multiplied by expRate only when expRate is above 1. SP is that experience times
    /// EnemySpDifficulty. For example, 40 experience with a rate of 1.5 and a difficulty of 0.5
    /// gives 60 experience and 30 SP. Both are truncated to int.
    /// </summary>
    private void OnChangeStatusByKillEnemy(EnemyStatus enemyStatus)
    {
        if (PurrNetManager.main != null)
            return;

        var leveledExp = Assets.Script.Game.GameHelper.CalculateFinalExp(enemyStatus.ExpGive, status.lv, enemyStatus.LevelEnemy);
        var expFinal = (float)leveledExp;

        if (statusAdd.expRate > 1f)
            expFinal *= statusAdd.expRate;
        var spFinal = expFinal * Server.Config.ServerBalanceConfigBridge.Current.EnemySpDifficulty;
        Debug.Log($"Player get {leveledExp} exp and {spFinal} sp");

        status.exp += (int)expFinal;
        status.sp += (int)spFinal;

        var leveledUp = UpdateExp(playLevelUpPresentation: true, syncLevelUpVitals: true);
        GLog.I.AddPersonalMessages(_heroIdentity, GLogMessageType.Reward, LocalizationManager.TranslateKey(LockitKey.log_mess_triner_kill_enemy), new System.Collections.Generic.List<object> { expFinal, (int)spFinal }, Color.white);

        SettingsStatusSave(isNeedSave: true, syncVitals: !leveledUp);
    }

    /// <summary>
    /// Plays the level-up presentation without sending vitals back, because the reward came from
    /// the server.
    /// </summary>
    public void ApplyKillRewardFromServer(int exp, int sp)
    {
        ApplyProgressReward(
            exp,
            sp,
            playLevelUpPresentation: true,
            syncLevelUpVitals: false,
            syncFinalVitals: false,
            "KillReward replicated");
    }

    /// <summary>
    /// Overwrites level, experience and SP with server values, then recomputes. Vitals are set
    /// after UpdateAttribute so they are clamped to the new maxima.
    /// </summary>
    public void ApplyReplicatedProgressReward(
        int expReward,
        int spReward,
        int playerLevel,
        int currentExp,
        int currentSp,
        int currentHp,
        int currentMp,
        bool leveledUp,
        string traceReason)
    {
        var safeLevel = Mathf.Clamp(playerLevel, 1, maxLv);
        status.lv = safeLevel;
        status.exp = Mathf.Max(0, currentExp);
        status.sp = Mathf.Max(0, currentSp);

        if (status.lv >= maxLv)
        {
            status.exp = 0;
            expMax = 0f;
        }
        else
        {
            CalculateEspMax();
        }

        CalculateStatusGrowth();
        UpdateAttribute(notifyStatusUpdated: true, reason: traceReason);
        statusCal.hp = Mathf.Clamp(currentHp, 0, hpMax);
        statusCal.mp = Mathf.Clamp(currentMp, 0, mpMax);

        if (leveledUp)
        {
            PlayLevelUpPresentation();
        }

        LogCurrentStatsTrace($"{traceReason} rewardExp={expReward} rewardSp={spReward} level={status.lv} exp={status.exp} sp={status.sp}");
        SettingsStatusSave(isNeedSave: true, syncVitals: false);
    }

    /// <summary>
    /// Loads a server progress payload. Normally the payload's level, experience, SP and vitals are
    /// used, with zero vitals refilled unless dead. In preserve mode the runtime level, experience,
    /// SP and vitals are kept, and only SP upgrade levels and the other copied fields come from the
    /// payload. The result is written back into PlayerStatusProgress.
    /// </summary>
    public void ApplyServerLoadedProgress(PlayerStatusProgress progress, string traceReason, bool preserveAuthoritativeVitalsAndProgress = false)
    {
        if (progress == null)
            return;

        EnsureDedicatedServerProgressOwnership();
        if (PlayerStatusProgress == null)
            PlayerStatusProgress = new PlayerStatusProgress();

        var preservedLevel = status.lv;
        var preservedExp = status.exp;
        var preservedSp = status.sp;
        var preservedHp = statusCal.hp;
        var preservedMp = statusCal.mp;
        // Death is read from current HP, not from the stored flag.
        var preservedIsDead = statusCal.hp <= 0;

        // The copy happens before status changes, so the preserved values captured above are the
        // only record of the previous runtime state.
        CopyStatusProgress(progress, PlayerStatusProgress);

        if (!preserveAuthoritativeVitalsAndProgress)
        {
            status.lv = Mathf.Clamp(progress.playerLevel, 1, maxLv);
            status.exp = Mathf.Max(0, progress.currentExp);
            status.sp = Mathf.Max(0, progress.currentSp);
        }
        spAttribute.levelAtk = progress.levelAtk;
        spAttribute.levelDef = progress.levelDef;
        spAttribute.levelAccuracy = progress.levelAccuracy;
        spAttribute.levelEvasion = progress.levelEvasion;
        spAttribute.levelCriticalRate = progress.levelCriticalRate;
        spAttribute.levelAttackSpeed = progress.levelAttackSpeed;
        spAttribute.levelAttackRange = progress.levelAttackRange;
        spAttribute.levelMoveSpeed = progress.levelMoveSpeed;

        if (status.lv >= maxLv)
        {
            status.exp = 0;
            expMax = 0f;
        }
        else
        {
            CalculateEspMax();
        }
        CalculateStatusGrowth();
        UpdateAttribute(notifyStatusUpdated: false, reason: traceReason);
        if (preserveAuthoritativeVitalsAndProgress)
        {
            status.lv = Mathf.Clamp(preservedLevel, 1, maxLv);
            status.exp = Mathf.Max(0, preservedExp);
            status.sp = Mathf.Max(0, preservedSp);
            statusCal.hp = preservedIsDead ? 0 : Mathf.Clamp(preservedHp, 0, hpMax);
            statusCal.mp = Mathf.Clamp(preservedMp, 0, mpMax);

            // Keep the persisted progress object itself as the authoritative
            // in-memory record; do not let a temporary instance drag it backward.
            PlayerStatusProgress.playerLevel = status.lv;
            PlayerStatusProgress.currentExp = status.exp;
            PlayerStatusProgress.currentSp = status.sp;
            PlayerStatusProgress.currentHp = statusCal.hp;
            PlayerStatusProgress.currentHpMax = hpMax;
            PlayerStatusProgress.currentMp = statusCal.mp;
            PlayerStatusProgress.currentMpMax = mpMax;
            PlayerStatusProgress.isDead = preservedIsDead;
            PlayerStatusProgress.currentExpMax = expMax;
        }
        else
        {
            statusCal.hp = progress.isDead ? 0 : Mathf.Clamp(progress.currentHp, 0, hpMax);
            statusCal.mp = Mathf.Clamp(progress.currentMp, 0, mpMax);
            if (!progress.isDead && statusCal.hp <= 0)
                statusCal.hp = hpMax;
            if (statusCal.mp <= 0)
                statusCal.mp = mpMax;
            PlayerStatusProgress.playerLevel = status.lv;
            PlayerStatusProgress.currentExp = status.exp;
            PlayerStatusProgress.currentSp = status.sp;
            PlayerStatusProgress.currentHp = statusCal.hp;
            PlayerStatusProgress.currentHpMax = hpMax;
            PlayerStatusProgress.currentMp = statusCal.mp;
            PlayerStatusProgress.currentMpMax = mpMax;
            // A dead payload forces HP to 0, so this follows progress.isDead.
            PlayerStatusProgress.isDead = progress.isDead && !(statusCal.hp > 0);
            PlayerStatusProgress.currentExpMax = expMax;
        }

        // From here on, the dedicated-server progress may be saved.
        if (_ownsDedicatedServerProgress)
            _hasAuthoritativeServerProgress = true;

        LogCurrentStatsTrace($"{traceReason} level={status.lv} exp={status.exp} sp={status.sp}");
    }

    /// <summary>
    /// Acts only on a server that is not also a client, and only once per instance.
    /// </summary>
    private void EnsureDedicatedServerProgressOwnership()
    {
        if (_ownsDedicatedServerProgress)
            return;

        var networkManager = PurrNetManager.main;
        if (networkManager == null || !networkManager.isServer || networkManager.isClient)
            return;

        // A dedicated server may host many heroes in one process. Never let
        // one hero's progress payload replace another hero's runtime
        // progression object.
        PlayerStatusProgress = new PlayerStatusProgress();
        _ownsDedicatedServerProgress = true;
    }

    /// <summary>
    /// Copies every persisted field, including PvP data, position, location and skill progress,
    /// into the existing target. Buff data is not part of this copy.
    /// </summary>
    private static void CopyStatusProgress(PlayerStatusProgress source, PlayerStatusProgress target)
    {
        if (source == null || target == null)
            return;

        // Preserve the runtime authoritative object. Only update its content for
        // a separately restored progress payload; never swap references.
        if (ReferenceEquals(source, target))
            return;

        target.lastHpRegenTime = source.lastHpRegenTime;
        target.lastMpRegenTime = source.lastMpRegenTime;
        target.lastCombatResourceUseTime = source.lastCombatResourceUseTime;
        target.playerLevel = source.playerLevel;
        target.currentHp = source.currentHp;
        target.currentHpMax = source.currentHpMax;
        target.currentMp = source.currentMp;
        target.currentMpMax = source.currentMpMax;
        target.isDead = source.isDead;
        target.currentExp = source.currentExp;
        target.currentExpMax = source.currentExpMax;
        target.currentSp = source.currentSp;
        target.karma = source.karma;
        target.pvpKills = source.pvpKills;
        target.pkKills = source.pkKills;
        target.pvpFlagUntilUnixSeconds = source.pvpFlagUntilUnixSeconds;
        target.levelAtk = source.levelAtk;
        target.levelDef = source.levelDef;
        target.levelAccuracy = source.levelAccuracy;
        target.levelEvasion = source.levelEvasion;
        target.levelCriticalRate = source.levelCriticalRate;
        target.levelAttackSpeed = source.levelAttackSpeed;
        target.levelAttackRange = source.levelAttackRange;
        target.levelMoveSpeed = source.levelMoveSpeed;
        target.positionX = source.positionX;
        target.positionY = source.positionY;
        target.positionZ = source.positionZ;
        target.currentLocation = source.currentLocation;
        CopySkillProgress(source, target);
    }

    /// <summary>
    /// Rebuilds the target lists with new entries. Null entries and entries with a non-positive id
    /// or level are dropped, and duplicate learned ids are added once.
    /// </summary>
    private static void CopySkillProgress(PlayerStatusProgress source, PlayerStatusProgress target)
    {
        if (source == null || target == null)
            return;

        target.skillLevels ??= new System.Collections.Generic.List<SaveData.DataStorage.SkillLevelProgress>();
        target.skillLevels.Clear();
        if (source.skillLevels != null)
        {
            for (var i = 0; i < source.skillLevels.Count; i++)
            {
                var entry = source.skillLevels[i];
                if (entry == null || entry.skillId <= 0 || entry.level <= 0)
                    continue;

                target.skillLevels.Add(new SaveData.DataStorage.SkillLevelProgress
                {
                    skillId = entry.skillId,
                    level = entry.level
                });
            }
        }

        target.learnedSkillIds ??= new System.Collections.Generic.List<int>();
        target.learnedSkillIds.Clear();
        if (source.learnedSkillIds == null)
            return;

        for (var i = 0; i < source.learnedSkillIds.Count; i++)
        {
            var skillId = source.learnedSkillIds[i];
            if (skillId <= 0 || target.learnedSkillIds.Contains(skillId))
                continue;

            target.learnedSkillIds.Add(skillId);
        }
    }

    /// <summary>
    /// Authoritative reward path. Negative amounts count as zero, and two zeros return false. It
    /// returns whether a level-up happened, not whether the reward was applied. Final vitals are
    /// sent only when asked and no level-up already handled them.
    /// </summary>
    public bool ApplyProgressReward(int exp, int sp, bool playLevelUpPresentation, bool syncLevelUpVitals, bool syncFinalVitals, string traceReason)
    {
        if (IsNonAuthoritativeNetworkClient)
        {
            LogVitalsTrace($"ApplyProgressReward rejectedNonAuthoritativeClient reason={traceReason} exp={exp} sp={sp}");
            return false;
        }
        if (exp < 0) exp = 0;
        if (sp < 0) sp = 0;
        if (exp == 0 && sp == 0)
            return false;

        status.exp += exp;
        status.sp += sp;
        var leveledUp = UpdateExp(playLevelUpPresentation, syncLevelUpVitals);
        UpdateStatus();
        LogCurrentStatsTrace($"{traceReason} exp={exp} sp={sp} leveledUp={leveledUp}");
        SettingsStatusSave(isNeedSave: true, syncVitals: syncFinalVitals && !leveledUp);
        return leveledUp;
    }

    /// <summary>
    /// Mirrors a replicated progression update, including an optional skill level and base-stat
    /// upgrade, then recomputes and clamps vitals to the new maxima. With a positive skillId it
    /// writes into PlayerStatusProgress.
    /// </summary>
    public void ApplyProgressionSnapshot(int playerLevel, int currentExp, int currentSp, int currentHp, int currentMp,
        int skillId, int skillLevel, int baseStatType, int baseStatLevel, bool leveledUp, string traceReason)
    {
        var beforeSkillLevel = PlayerStatusProgress != null && skillId > 0
            ? PlayerStatusProgress.GetSkillLevel(skillId)
            : 0;

        status.lv = Mathf.Clamp(playerLevel, 1, maxLv);
        status.exp = Mathf.Max(0, currentExp);
        status.sp = Mathf.Max(0, currentSp);
        if (skillId > 0)
            PlayerStatusProgress.SetSkillLevel(skillId, skillLevel);

        // A level of 0 or less means no base-stat change.
        if (baseStatLevel > 0)
            ApplyReplicatedBaseStatLevel(baseStatType, baseStatLevel);

        if (status.lv >= maxLv)
        {
            status.exp = 0;
            expMax = 0f;
        }
        else
        {
            CalculateEspMax();
        }
        CalculateStatusGrowth();
        UpdateAttribute(notifyStatusUpdated: true, reason: traceReason);
        statusCal.hp = Mathf.Clamp(currentHp, 0, hpMax);
        statusCal.mp = Mathf.Clamp(currentMp, 0, mpMax);
        if (leveledUp)
            PlayLevelUpPresentation();

        SettingsStatusSave(isNeedSave: true, syncVitals: false);
        if (PlayerStatusProgress != null && skillId > 0)
            PlayerStatusProgress.GetSkillLevel(skillId);
        E?.OnUpdateStatus();
        E?.OnSkillHotBarChanged();
    }

    /// <summary>
    /// The type is cast through byte. Only Attack, Defense, Evasion and Accuracy are handled, and
    /// any other type is ignored.
    /// </summary>
    private void ApplyReplicatedBaseStatLevel(int baseStatType, int level)
    {
        switch ((BaseStatUpgradeType)(byte)baseStatType)
        {
            case BaseStatUpgradeType.Attack:
                spAttribute.levelAtk = level;
                PlayerStatusProgress.levelAtk = level;
                break;
            case BaseStatUpgradeType.Defense:
                spAttribute.levelDef = level;
                PlayerStatusProgress.levelDef = level;
                break;
            case BaseStatUpgradeType.Evasion:
                spAttribute.levelEvasion = level;
                PlayerStatusProgress.levelEvasion = level;
                break;
            case BaseStatUpgradeType.Accuracy:
                spAttribute.levelAccuracy = level;
                PlayerStatusProgress.levelAccuracy = level;
                break;
        }
    }

    private void PlayLevelUpPresentation()
    {
        var levelUpEffect = ClientSettings.Instance != null ? ClientSettings.Instance.LevelUpEffect : null;
        AudioGameManager.Instance?.PlaySoundAction(SFXAction.LevelUp);

        // Spawned slightly above the player's position rather than parented to the player.
        if (levelUpEffect != null)
            PurrNet.UnityProxy.Instantiate(levelUpEffect, transform.position + Vector3.up * 0.01f, Quaternion.identity);
    }

    /// <summary>
    /// Copies runtime values into PlayerStatusProgress every time, stamping both regen times with
    /// now and setting isDead from HP. Pure clients never sync or persist but still raise the
    /// status-changed call. A storage save first tries the server's authoritative save and falls
    /// back to E.OnSavePlayerStatus when that returns false.
    /// </summary>
    public void SettingsStatusSave(bool isNeedSave = false, bool syncVitals = true)
    {
        LogVitalsTrace($"SettingsStatusSave begin isNeedSave={isNeedSave} syncVitals={syncVitals}");
        LogProgressTrace("SettingsStatusSave progress before write", PlayerStatusProgress);
        PlayerStatusProgress.lastHpRegenTime = TimeProvider.Now;
        PlayerStatusProgress.lastMpRegenTime = TimeProvider.Now;
        PlayerStatusProgress.lastCombatResourceUseTime = _lastCombatResourceUseTime;
        PlayerStatusProgress.playerLevel = status.lv;
        PlayerStatusProgress.currentHp = statusCal.hp;
        PlayerStatusProgress.currentHpMax = hpMax;
        PlayerStatusProgress.currentMp = statusCal.mp;
        PlayerStatusProgress.currentMpMax = mpMax;
        PlayerStatusProgress.isDead = statusCal.hp <= 0;
        PlayerStatusProgress.currentExp = status.exp;
        PlayerStatusProgress.currentExpMax = expMax;
        PlayerStatusProgress.currentSp = status.sp;
        PlayerStatusProgress.levelAtk = spAttribute.levelAtk;
        PlayerStatusProgress.levelDef = spAttribute.levelDef;
        PlayerStatusProgress.levelAccuracy = spAttribute.levelAccuracy;
        PlayerStatusProgress.levelEvasion = spAttribute.levelEvasion;
        PlayerStatusProgress.levelCriticalRate = spAttribute.levelCriticalRate;
        PlayerStatusProgress.levelAttackSpeed = spAttribute.levelAttackSpeed;
        PlayerStatusProgress.levelAttackRange = spAttribute.levelAttackRange;
        PlayerStatusProgress.levelMoveSpeed = spAttribute.levelMoveSpeed;
        LogProgressTrace("SettingsStatusSave progress after write", PlayerStatusProgress);

        if (IsNonAuthoritativeNetworkClient)
        {
            isNeedSave = false;
            syncVitals = false;
        }
        if (syncVitals)
            SyncLocalVitalsToServerIfNeeded();
        E.OnChangePlayerStatus();
        if (isNeedSave)
        {
            // Dedicated-server progress is not saved until an authoritative load has happened.
            if (!_ownsDedicatedServerProgress || _hasAuthoritativeServerProgress)
            {
                var persistedServerRecord = TrySaveAuthoritativeServerStatus();
                if (!persistedServerRecord)
                    E.OnSavePlayerStatus();
            }
        }
    }

    private bool TrySaveAuthoritativeServerStatus()
    {
        // Returns true only on the server, and only when the hero identity accepted the save.
        return _heroIdentity != null &&
               _heroIdentity.isServer &&
               _heroIdentity.TrySaveAuthoritativeStatus(PlayerStatusProgress);
    }

    /// <summary>
    /// Records now as the last combat use. It notifies listeners only when this starts a new block,
    /// then restarts the expiry timer.
    /// </summary>
    public void RegisterCombatResourceUse()
    {
        var wasBlocked = IsRegenBlockedByCombat();
        _lastCombatResourceUseTime = TimeProvider.Now;
        PlayerStatusProgress.lastCombatResourceUseTime = _lastCombatResourceUseTime;
        ScheduleCombatRegenBlockRefresh(notifyCurrentState: !wasBlocked);
    }

    /// <summary>
    /// With a use at 100, time 109 is still blocked and 110 is not.
    /// </summary>
    public bool IsRegenBlockedByCombat()
    {
        return TimeProvider.Now - _lastCombatResourceUseTime < CombatRegenLockDurationSeconds;
    }

    /// <summary>
    /// Replaces any running timer. For example, a use at 100 checked at 103 leaves 7 s. With no
    /// time left, it only reports "not blocked" if asked.
    /// </summary>
    private void ScheduleCombatRegenBlockRefresh(bool notifyCurrentState)
    {
        CancelAndDispose(ref _combatRegenBlockCts);

        var remaining = CombatRegenLockDurationSeconds - (TimeProvider.Now - _lastCombatResourceUseTime);
        if (remaining <= 0d)
        {
            if (notifyCurrentState)
                CombatRegenBlockedChanged?.Invoke(false);
            return;
        }

        if (notifyCurrentState)
            CombatRegenBlockedChanged?.Invoke(true);

        _combatRegenBlockCts = new CancellationTokenSource();
        RefreshCombatRegenBlockAsync((float)remaining, _combatRegenBlockCts.Token).Forget();
    }

    /// <summary>
    /// After the delay it checks again and stays silent if the block is still active. Otherwise it
    /// clears its own source and reports the block as ended.
    /// </summary>
    private async UniTaskVoid RefreshCombatRegenBlockAsync(float delaySeconds, CancellationToken token)
    {
        try
        {
            await UniTask.Delay(TimeSpan.FromSeconds(delaySeconds), cancellationToken: token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (_disposed || IsRegenBlockedByCombat())
            return;

        CancelAndDispose(ref _combatRegenBlockCts);
        CombatRegenBlockedChanged?.Invoke(false);
    }

    public void NotifyAuthoritativeVitalsChanged()
    {
        AuthoritativeVitalsChanged?.Invoke();
    }

    /// <summary>
    /// Outside the game scene nothing happens. Otherwise the progress position is always updated,
    /// but a save is requested only after moving at least 5 units from the last saved point, which
    /// starts at the origin.
    /// </summary>
    public void UpdateStatusPosition(Vector3 position)
    {
        if (SceneType.Game != Navigation.NavigationService.CurrentSceneType) return;


        PlayerStatusProgress.CurrentPosition = position;
        var distanceMove = GetDistance(_lastSavedPosition, position);

        if (distanceMove < 5f) return;
        E.OnSavePlayerStatus();
        _lastSavedPosition = position;

    }

    private float GetDistance(Vector3 a, Vector3 b) => Vector3.Distance(a, b);

    /// <summary>
    /// For example, startExp 100, level 3, difficulty 2 and multiple 1.5 give 100 × 9 × 1.5 = 1350.
    /// The result is rounded and at least 1.
    /// </summary>
    private void CalculateEspMax()
    {
        var levelFactor = Mathf.Pow(status.lv, Server.Config.ServerBalanceConfigBridge.Current.PlayerLevelDifficulty);
        var raw = startExp * levelFactor * multipleExp;
        expMax = Mathf.Max(1, Mathf.RoundToInt(raw));
    }

    /// <summary>
    /// Stores the location and requests a save right away, without the distance throttle used for
    /// positions.
    /// </summary>
    public void UpdateStatusLocation(LocationsType location)
    {
        PlayerStatusProgress.currentLocation = location;
        E.OnChangePlayerStatus();
        //Lưu lại
        E.OnSavePlayerStatus();
    }

    /// <summary>
    /// UpdateAttribute applies penalties from isWeaponTypePenalty and isGradePenalty, so changing
    /// only this flag leaves stats unchanged apart from the recompute. An unchanged value returns
    /// early.
    /// </summary>
    public void SetPenaltyStatus(bool isPenalty)
    {
        if (this.isPenalty == isPenalty)
            return;

        this.isPenalty = isPenalty;
        UpdateAttribute(reason: $"SetPenaltyStatus isPenalty={isPenalty}");
    }

    /// <summary>
    /// Clamps the grade level and derives the flags from it. When nothing changed, only the
    /// grade-penalty effect is synced. Otherwise the flags are stored, stats are recomputed, and
    /// the effect is synced with the new level.
    /// </summary>
    public void SetPenaltyStates(bool weaponTypePenalty, int gradePenaltyLevel, bool notifyStatusUpdated = true)
    {
        gradePenaltyLevel = Game.Combat.EquipmentPenaltyCalculator.ClampGradePenaltyLevel(gradePenaltyLevel);
        var gradePenalty = gradePenaltyLevel > 0;
        var anyPenalty = weaponTypePenalty || gradePenalty;
        if (isPenalty == anyPenalty &&
            isWeaponTypePenalty == weaponTypePenalty &&
            isGradePenalty == gradePenalty &&
            this.gradePenaltyLevel == gradePenaltyLevel)
        {
            Game.Combat.EquipmentPenaltyStatusEffectService.SyncGradePenaltyEffect(this, gradePenaltyLevel);
            return;
        }

        isWeaponTypePenalty = weaponTypePenalty;
        isGradePenalty = gradePenalty;
        this.gradePenaltyLevel = gradePenaltyLevel;
        isPenalty = anyPenalty;
        UpdateAttribute(notifyStatusUpdated, reason: $"SetPenaltyStates weaponType={weaponTypePenalty} gradeLevel={gradePenaltyLevel}");
        Game.Combat.EquipmentPenaltyStatusEffectService.SyncGradePenaltyEffect(this, gradePenaltyLevel);
    }

    #endregion

    #region Utility Methods

    /// <summary>
    /// Decrements the live count, unsubscribes both event handlers, and then disposes.
    /// </summary>
    void OnDestroy()
    {
        LiveInstanceCount = Mathf.Max(0, LiveInstanceCount - 1);
        E.KillEnemy -= OnChangeStatusByKillEnemy;
        DisposeStatusEffects();
        Dispose();
    }

    /// <summary>
    /// Immutable copy of the traced stats, used to compare values before and after a change.
    /// </summary>
    public readonly struct PlayerStatsTraceSnapshot
    {
        public readonly int Level;
        public readonly int Atk;
        public readonly int Def;
        public readonly int Accuracy;
        public readonly int Evasion;
        public readonly float CriticalRate;
        public readonly float AtkSpd;
        public readonly float AtkRange;
        public readonly float MoveSpd;

        public PlayerStatsTraceSnapshot(int level, int atk, int def, int accuracy, int evasion, float criticalRate, float atkSpd, float atkRange, float moveSpd)
        {
            Level = level;
            Atk = atk;
            Def = def;
            Accuracy = accuracy;
            Evasion = evasion;
            CriticalRate = criticalRate;
            AtkSpd = atkSpd;
            AtkRange = atkRange;
            MoveSpd = moveSpd;
        }

        /// <summary>
        /// Integer fields must match exactly, and float fields may differ by up to
        /// StatTraceFloatTolerance.
        /// </summary>
        public bool HasDifferentValues(PlayerStatsTraceSnapshot other)
        {
            return Level != other.Level ||
                   Atk != other.Atk ||
                   Def != other.Def ||
                   Accuracy != other.Accuracy ||
                   Evasion != other.Evasion ||
                   Mathf.Abs(CriticalRate - other.CriticalRate) > StatTraceFloatTolerance ||
                   Mathf.Abs(AtkSpd - other.AtkSpd) > StatTraceFloatTolerance ||
                   Mathf.Abs(AtkRange - other.AtkRange) > StatTraceFloatTolerance ||
                   Mathf.Abs(MoveSpd - other.MoveSpd) > StatTraceFloatTolerance;
        }

        public string Format()
        {
            return $"lv={Level} atk={Atk} def={Def} acc={Accuracy} eva={Evasion} crit={CriticalRate:0.###} atkSpd={AtkSpd:0.###} atkRange={AtkRange:0.###} move={MoveSpd:0.###}";
        }
    }

    /// <summary>
    /// Whole Unix seconds stored as a double, so any difference between two readings is a whole
    /// number.
    /// </summary>
    public static class TimeProvider
    {
        public static double Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    #endregion
}
