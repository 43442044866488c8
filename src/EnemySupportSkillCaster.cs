/*
 * Casts an enemy's support skill from a configured entry. It checks in turn that this side may
 * cast, the entry's own readiness, the skill definition, MP, the target, and stack and refresh
 * rules. It then spends MP and applies either a status effect or an instant amount to the enemy
 * itself or a player. Success marks the entry used and stamps a shared time that callers can test
 * with IsGlobalSupportCooldownReady. TryUseSupportSkill does not check that cooldown itself.
 * Amounts are based on the enemy's live stats, and the log hooks do no output.
 */
using Game.Skill;
using Game.StatusEffects;
using HeroIdentity = Server.HeroIdentity;
using UnityEngine;
using Game.Skill.Enum;

[DisallowMultipleComponent]
[RequireComponent(typeof(EnemyController))]
[RequireComponent(typeof(EnemyStatus))]
public sealed class EnemySupportSkillCaster : MonoBehaviour
{
    private const string CastLogTag = "[ENEMY_DEBUFF_CAST]";
    [SerializeField] private float _globalSupportCooldownSeconds = 2f;
    [SerializeField] private EnemyController _enemyController;
    [SerializeField] private EnemyStatus _enemyStatus;
    [SerializeField] private Server.EnemyIdentity _enemyIdentity;
    /// <summary>
    /// Negative infinity makes the first cooldown check pass: any time minus negative infinity is
    /// positive infinity.
    /// </summary>
    private float _lastSupportUseTime = float.NegativeInfinity;

    private void Awake()
    {
        CacheReferences();
    }

    /// <summary>
    /// Fills missing references when values change in the editor, so serialized fields are set
    /// before play.
    /// </summary>
    private void OnValidate()
    {
        CacheReferences();
    }

    /// <summary>
    /// A spawned network identity allows casting only on the server. Without one, casting is
    /// allowed when there is no network manager or it is the server. A missing or dead status
    /// always blocks.
    /// </summary>
    public bool CanCastSupportSkills =>
        _enemyStatus != null &&
        _enemyStatus.IsAlive &&
        (_enemyIdentity != null && _enemyIdentity.isSpawned
            ? _enemyIdentity.isServer
            : PurrNet.NetworkManager.main == null || PurrNet.NetworkManager.main.isServer);

    private void CacheReferences()
    {
        if (_enemyController == null)
        {
            _enemyController = GetComponent<EnemyController>();
        }

        if (_enemyStatus == null)
        {
            _enemyStatus = GetComponent<EnemyStatus>();
        }

        if (_enemyIdentity == null)
        {
            _enemyIdentity = GetComponent<Server.EnemyIdentity>();
        }
    }

    /// <summary>
    /// A negative cooldown is treated as 0. Example: last use at 10, cooldown 2, now 11.5 gives
    /// 1.5, which is not yet ready.
    /// </summary>
    public bool IsGlobalSupportCooldownReady(float currentTime)
    {
        return currentTime - _lastSupportUseTime >= Mathf.Max(0f, _globalSupportCooldownSeconds);
    }

    /// <summary>
    /// MP is only checked at first and is spent after the target and effect rules pass, so a
    /// refused effect costs nothing. The entry and the global time are updated only when the action
    /// applies.
    /// </summary>
    public bool TryUseSupportSkill(EnemySupportSkillEntry entry)
    {
        if (!CanCastSupportSkills || entry == null || !entry.Enabled || !entry.HasSkillDefinition)
        {
            return false;
        }

        float now = Time.time;
        if (!entry.IsReady(now))
        {
            return false;
        }

        if (!_enemyController.TryGetSupportSkill(entry, out ActiveSkillSupport skill, out EnemySupportSkillDefinition definition))
        {
            return false;
        }

        LogCastAttempt($"resolved skill={skill.skillName} definition={entry.SkillDefinitionId} mp={_enemyStatus?.status.mp}/{_enemyStatus?.MaxMp} mpUse={skill.mpUse}");

        if (!_enemyController.CanSpendMpForSkill(skill.mpUse))
        {
            LogEnemyDebuffResult(skill, null, false, "not enough mp");
            return false;
        }

        if (!_enemyController.TryResolveSupportSkillTarget(
                entry,
                out var targetHeroIdentity,
                out PlayerStatus playerStatus,
                out var targetType))
        {
            LogEnemyDebuffResult(skill, null, false, "target resolution failed");
            return false;
        }

        // Pre-check so MP is not spent on an effect the target would refuse. TryApplyStatusEffect
        // runs the same check again.
        if (skill.supportActionType == SupportActionType.StatusEffect &&
            !CanApplyOrRefreshStatusEffect(entry, skill, playerStatus, targetType))
        {
            LogEnemyDebuffResult(skill, playerStatus, false, "effect was blocked by refresh/stack rules or target has no controller");
            return false;
        }

        if (!_enemyController.TrySpendMpForSkill(skill.mpUse))
        {
            LogEnemyDebuffResult(skill, playerStatus, false, "failed to spend mp");
            return false;
        }

        LogEnemyDebuffAttempt(skill, playerStatus, targetType);

        string failReason = string.Empty;
        // Utility and unknown action types give false, so the entry is not marked used.
        var applied = skill.supportActionType switch
        {
            SupportActionType.StatusEffect => TryApplyStatusEffect(entry, skill, targetHeroIdentity, playerStatus, targetType, out failReason),
            SupportActionType.InstantHeal => TryApplyInstantSupport(skill, targetHeroIdentity, playerStatus, targetType, out failReason),
            SupportActionType.Utility => false,
            _ => false
        };

        var resultReason = skill.supportActionType == SupportActionType.Utility
            ? "utility is not supported for enemy support cast"
            : (applied ? "applied" : failReason);

        LogEnemyDebuffResult(skill, playerStatus, applied, resultReason);

        if (applied)
        {
            // The identity is notified only for hits on a resolved player target, not for
            // self-casts.
            if (targetType == StatusEffectTargetType.Enemy && targetHeroIdentity != null)
            {
                _enemyIdentity?.NotifySupportSkillApplied(
                    targetHeroIdentity,
                    _enemyStatus?.enemyName,
                    skill.skillName);
            }

            entry.MarkUsed(now);
            _lastSupportUseTime = now;
        }

        return applied;
    }

    public void LogCastSkip(string reason)
    {
        // Debug logging disabled for network-safe runtime.
    }

    private void LogCastAttempt(string message)
    {
        // Debug logging disabled for network-safe runtime.
    }

    /// <summary>
    /// Builds effect data at scale 1 from the enemy's current stat for the skill's attribute. It
    /// then applies it to the enemy's own controller or the player's, with this enemy's status as
    /// the source.
    /// </summary>
    private bool TryApplyStatusEffect(
        EnemySupportSkillEntry entry,
        ActiveSkillSupport skill,
        HeroIdentity targetHeroIdentity,
        PlayerStatus playerStatus,
        StatusEffectTargetType targetType,
        out string failReason)
    {
        failReason = string.Empty;
        if (skill == null)
        {
            failReason = "skill is null";
            return false;
        }

        if (!CanApplyOrRefreshStatusEffect(entry, skill, playerStatus, targetType))
        {
            failReason = "effect was blocked by refresh/stack rules or target has no controller";
            return false;
        }

        StatusEffectData effectData = SupportSkillEffectBuilder.BuildStatusEffectData(
            skill,
            1f,
            targetType,
            GetEnemyBaseValue(skill.addAttribute));
        if (effectData == null)
        {
            failReason = "failed to build status effect data";
            return false;
        }

        bool applied = targetType switch
        {
            StatusEffectTargetType.Self => _enemyStatus.StatusEffectController != null &&
                                           _enemyStatus.StatusEffectController.TryApplyEffect(effectData, _enemyStatus),
            StatusEffectTargetType.Enemy => playerStatus?.StatusEffectController != null &&
                                            playerStatus.StatusEffectController.TryApplyEffect(effectData, _enemyStatus),
            _ => false
        };

        if (!applied)
        {
            failReason = "target status effect controller rejected the effect";
        }

        return applied;
    }

    /// <summary>
    /// The amount is computed from the enemy's current stat for the skill's attribute, and zero or
    /// less is refused. The executor's last argument is true only when the identity is missing or
    /// not spawned. In the spawned case the FX is played through the identity instead, and only if
    /// the skill has buffFX.
    /// </summary>
    private bool TryApplyInstantSupport(
        ActiveSkillSupport skill,
        HeroIdentity targetHeroIdentity,
        PlayerStatus playerStatus,
        StatusEffectTargetType targetType,
        out string failReason)
    {
        failReason = string.Empty;
        if (skill == null)
        {
            failReason = "skill is null";
            return false;
        }

        float sourceStat = GetEnemyBaseValue(skill.addAttribute);
        int amount = SupportSkillEffectBuilder.CalculateInstantSupportAmount(skill, sourceStat, 1f);
        if (amount <= 0)
        {
            failReason = "calculated instant amount is zero";
            return false;
        }

        bool useNetworkPath = _enemyIdentity != null && _enemyIdentity.isSpawned;
        bool applied = targetType switch
        {
            StatusEffectTargetType.Self => SupportSkillEffectExecutor.ApplyInstantSupport(_enemyStatus, skill, amount, !useNetworkPath),
            StatusEffectTargetType.Enemy => playerStatus != null &&
                                            SupportSkillEffectExecutor.ApplyInstantSupport(playerStatus, skill, amount, !useNetworkPath),
            _ => false
        };

        if (!applied)
        {
            failReason = "instant support executor rejected the effect";
            return applied;
        }

        if (useNetworkPath && skill.buffFX != null)
        {
            _enemyIdentity.PlayInstantSupportFx(skill.skillID, targetHeroIdentity);
        }

        return applied;
    }

    /// <summary>
    /// Reads live status, not the base snapshot, so buffs active on the enemy change the source
    /// value.
    /// </summary>
    private float GetEnemyBaseValue(AddAttribute attribute)
    {
        EnemyStatus.Attribute status = _enemyStatus.status;
        return attribute switch
        {
            AddAttribute.hp => status.hp,
            AddAttribute.mp => status.mp,
            AddAttribute.atk => status.atk,
            AddAttribute.def => status.def,
            AddAttribute.accuracy => status.accuracy,
            AddAttribute.evasion => status.evasion,
            AddAttribute.criticalRate => status.criticalRate,
            AddAttribute.atkSpd => status.atkSpd,
            AddAttribute.atkRange => status.atkRange,
            AddAttribute.moveSpd => status.movespd,
            _ => 0f
        };
    }

    /// <summary>
    /// Decision order: a missing target controller refuses, and no active effect with this id
    /// allows. SkipIfSameEffectAlreadyActive refuses when the skill neither refreshes nor stacks,
    /// and stacking below max allows (maxStacks of 0 or less counts as 1). Otherwise only a refresh
    /// is possible, once remaining time drops under duration times the clamped fraction. Example:
    /// duration 10 and fraction 0.3 allow a refresh at 3 seconds or less.
    /// </summary>
    private bool CanApplyOrRefreshStatusEffect(
        EnemySupportSkillEntry entry,
        ActiveSkillSupport skill,
        PlayerStatus playerStatus,
        StatusEffectTargetType targetType)
    {
        if (entry == null || skill == null)
        {
            return false;
        }

        var controller = targetType switch
        {
            StatusEffectTargetType.Self => _enemyStatus?.StatusEffectController,
            StatusEffectTargetType.Enemy => playerStatus?.StatusEffectController,
            _ => null
        };

        if (controller == null)
        {
            return false;
        }

        string effectId = SupportSkillEffectBuilder.BuildEffectId(skill);
        if (!controller.TryGetEffect(effectId, out AppliedStatusEffect activeEffect))
        {
            return true;
        }

        if (entry.SkipIfSameEffectAlreadyActive && !skill.canRefreshDuration && skill.stackMode != StatusEffectStackMode.Stack)
        {
            return false;
        }

        if (skill.stackMode == StatusEffectStackMode.Stack && activeEffect.Stacks < Mathf.Max(1, skill.maxStacks))
        {
            return true;
        }

        if (!skill.canRefreshDuration)
        {
            return false;
        }

        float refreshThreshold = Mathf.Max(0.01f, skill.duration) * Mathf.Clamp01(entry.RefreshWhenRemainingBelowNormalized);
        return activeEffect.RemainingDuration <= refreshThreshold;
    }

    private void LogEnemyDebuffAttempt(ActiveSkillSupport skill, PlayerStatus playerStatus, StatusEffectTargetType targetType)
    {
        if (skill == null)
        {
            return;
        }

        // Debug logging disabled for network-safe runtime.
    }

    private void LogEnemyDebuffResult(ActiveSkillSupport skill, PlayerStatus playerStatus, bool success, string reason)
    {
        if (skill == null)
        {
            return;
        }

        // Debug logging disabled for network-safe runtime.
    }
}
