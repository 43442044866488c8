/*
 * Per-enemy settings for one support skill, referenced by definition ID, plus a cooldown timer.
 * The accessors clamp inspector values at read time, so durations read as zero or more and chances
 * stay within 0 to 1. IsReady compares a caller-supplied time with the last time passed to
 * MarkUsed, and ResetRuntimeState clears that time. The timer is not serialized.
 */
using System;
using PurrNet.Packing;
using UnityEngine;

[Serializable]
public sealed class EnemySupportSkillEntry : IPurrEquatable<EnemySupportSkillEntry>
{
    [Tooltip("Включает или полностью отключает эту запись support-скилла для конкретного врага.")]
    [SerializeField] private bool _enabled = true;
    [Tooltip("Идентификатор skill definition в базе enemy support skills. По нему находится общий ActiveSkillSupport с параметрами эффекта.")]
    [SerializeField] private string _skillDefinitionId = string.Empty;
    [Tooltip("Индивидуальный кулдаун этой записи в секундах. Ограничивает, как часто конкретный support-скилл может успешно срабатывать.")]
    [SerializeField] private float _cooldownSeconds = 8f;
    [Tooltip("Вероятность применения support-скилла при очередной попытке использования. Значение ожидается в диапазоне от 0 до 1.")]
    [SerializeField, Range(0f, 1f)] private float _chanceToUse = 0.2f;
    [Tooltip("Дополнительный шанс применения этого support-скилла при критическом ударе моба. Используется в атакующем цикле вместо обычного Chance To Use, когда удар получился критическим.")]
    [SerializeField, Range(0f, 1f)] private float _chanceToApplyOnCriticalHit = 0f;
    [Tooltip("Если true, support-скилл пытается сработать вместо обычного удара. Если false, support-скилл пытается примениться вместе с ударом, не отменяя саму атаку.")]
    [SerializeField] private bool _replaceBasicAttack = true;
    [Tooltip("Требовать ли для вражеского support-скилла недавнего атакующего. Обычно используется для дебаффов и эффектов, которые логичнее вешать на того, кто недавно ударил врага.")]
    [SerializeField] private bool _requireRecentAttacker = true;
    [Tooltip("Временное окно в секундах, в течение которого атакующий считается недавним. Если окно истекло, враг попробует взять текущую цель; если это невозможно, скилл может не сработать.")]
    [SerializeField] private float _recentAttackerWindow = 4f;
    [Tooltip("Если true, повторное наложение уже активного такого же эффекта будет пропущено, когда сам support-скилл не поддерживает обновление длительности и стакание.")]
    [SerializeField] private bool _skipIfSameEffectAlreadyActive = true;
    [Tooltip("Порог обновления длительности для эффектов, которые умеют refresh duration. Значение нормализовано: 0.25 означает, что эффект можно обновить, когда осталось 25% его общей длительности или меньше.")]
    [SerializeField, Range(0f, 1f)] private float _refreshWhenRemainingBelowNormalized = 0.25f;

    /// <summary>
    /// Negative infinity makes a fresh or reset entry ready at once, because any current time minus
    /// it is positive infinity.
    /// </summary>
    [NonSerialized] private float _lastUseTime = float.NegativeInfinity;

    public bool Enabled => _enabled;
    public string SkillDefinitionId => _skillDefinitionId;
    /// <summary>
    /// A negative inspector value reads as 0, which makes the entry ready on every check.
    /// </summary>
    public float CooldownSeconds => Mathf.Max(0f, _cooldownSeconds);
    /// <summary>
    /// Clamp01 applies the range again at read time, so a stored 1.3 reads as 1 and -0.2 reads as
    /// 0.
    /// </summary>
    public float ChanceToUse => Mathf.Clamp01(_chanceToUse);
    public float ChanceToApplyOnCriticalHit => Mathf.Clamp01(_chanceToApplyOnCriticalHit);
    public bool ReplaceBasicAttack => _replaceBasicAttack;
    public bool RequireRecentAttacker => _requireRecentAttacker;
    public float RecentAttackerWindow => Mathf.Max(0f, _recentAttackerWindow);
    public bool SkipIfSameEffectAlreadyActive => _skipIfSameEffectAlreadyActive;
    public float RefreshWhenRemainingBelowNormalized => Mathf.Clamp01(_refreshWhenRemainingBelowNormalized);
    public float LastUseTime => _lastUseTime;
    /// <summary>
    /// True only for a non-blank ID; an ID made only of whitespace counts as missing.
    /// </summary>
    public bool HasSkillDefinition => !string.IsNullOrWhiteSpace(_skillDefinitionId);

    /// <summary>
    /// Works in whatever time unit the caller passes. With an 8 second cooldown and last use at 10,
    /// a check at 17 gives 7 and fails, while a check at 18 passes.
    /// </summary>
    public bool IsReady(float currentTime)
    {
        return currentTime - _lastUseTime >= CooldownSeconds;
    }

    /// <summary>
    /// Records the time without checking IsReady, so calling it early restarts the cooldown from
    /// that time.
    /// </summary>
    public void MarkUsed(float currentTime)
    {
        _lastUseTime = currentTime;
    }

    public void ResetRuntimeState()
    {
        _lastUseTime = float.NegativeInfinity;
    }

    /// <summary>
    /// Compares every serialized setting and also the runtime last use time, so two entries with
    /// equal settings differ once only one of them has been used.
    /// </summary>
    public bool PurrEquals(EnemySupportSkillEntry other)
    {
        return other._enabled == _enabled
            && other._skillDefinitionId == _skillDefinitionId
            && other._cooldownSeconds == _cooldownSeconds
            && other._chanceToUse == _chanceToUse
            && other._chanceToApplyOnCriticalHit == _chanceToApplyOnCriticalHit
            && other._replaceBasicAttack == _replaceBasicAttack
            && other._requireRecentAttacker == _requireRecentAttacker
            && other._recentAttackerWindow == _recentAttackerWindow
            && other._skipIfSameEffectAlreadyActive == _skipIfSameEffectAlreadyActive
            && other._refreshWhenRemainingBelowNormalized == _refreshWhenRemainingBelowNormalized
            && other._lastUseTime == _lastUseTime;
    }
}
