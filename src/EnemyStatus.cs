/*
 * Holds an enemy's combat attributes and acts as the target through which status effects change
 * them. Awake snapshots the inspector values into a base record, with accuracy and evasion
 * computed from level instead. Live stats are then rebuilt as base plus the signed deltas gathered
 * in statusAdd. Each stat buff or debuff adds to or subtracts from those deltas and triggers a
 * rebuild that keeps current HP and MP. Periodic ticks and instant support go to the enemy
 * controller's damage and heal methods. Effect FX are tracked by key, and the game manager is
 * notified after each apply or remove. Experience reward and a damage scale are derived from level
 * and monster grade.
 */
using NorroVel.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Enemy.EnemyHelper;
using Game.Skill.Enum;

[RequireComponent(typeof(Game.StatusEffects.StatusEffectController))]
[DisallowMultipleComponent]
public class EnemyStatus : MonoBehaviour, Game.StatusEffects.IStatusEffectTarget
{
    [SerializeField] private Game.StatusEffects.StatusEffectController _statusEffectController;
    [SerializeField] private EnemyController _enemyController;
    /// <summary>
    /// Accumulated signed modifier deltas layered on _baseStatus. ApplyStatModifier adds to them
    /// and RecalculateStatusPreserveHpMp folds them into status.
    /// </summary>
    [HideInInspector] public SubAttribute statusAdd = new SubAttribute();
    /// <summary>
    /// Snapshot taken once in Awake by CacheBaseStatus. MaxHp, MaxMp, percentage effect values and
    /// every recalculation read from here, never from the live status.
    /// </summary>
    private Attribute _baseStatus = new Attribute();
    /// <summary>
    /// One FX instance per key from GetStatusEffectFxKey, so a repeated apply of the same effect
    /// does not spawn a second copy.
    /// </summary>
    private readonly Dictionary<string, GameObject> _activeStatusEffectFx = new Dictionary<string, GameObject>();

    [Header("Basic Info")]
    public string enemyName;
    public int enemyID;

    [Header("Leveling & Experience")]
    public int LevelEnemy;

    [Header("Attributes")]
    public Attribute status = new Attribute();

    [Header("Accuracy / Evasion Profile")]
    [Range(-5, 5)]
    public int accuracyProfileBonus;
    [Range(-5, 5)]
    public int evasionProfileBonus;

    public MonsterGrade monsterGrade;
    /// <summary>
    /// Scaled by level and grade in CalculateExperience.
    /// </summary>
    public int baseExpMax = 25;
    public bool IsAlive => status.hp > 0;
    public Transform StatusEffectAnchor => transform;
    public Game.StatusEffects.StatusEffectController StatusEffectController => _statusEffectController;
    /// <summary>
    /// Never below 1: a base of 100 with statusAdd.hp of -150 gives 1. MaxMp below bottoms out at
    /// 0.
    /// </summary>
    public int MaxHp => Mathf.Max(1, _baseStatus.hp + statusAdd.hp);
    public int MaxMp => Mathf.Max(0, _baseStatus.mp + statusAdd.mp);

    [System.Serializable]
    public class Attribute : PurrNet.Packing.IPurrEquatable<EnemyStatus.Attribute>
    {
        public int hp;
        public int mp;
        public int atk;
        public int def;
        public int accuracy;
        public int evasion;
        public float criticalRate;
        public float atkSpd;
        public float atkRange;
        public float movespd;

        public bool PurrEquals(EnemyStatus.Attribute other)
        {

            if (
                other.hp != hp ||
                other.mp != mp ||
                other.atk != atk ||
                other.def != def ||
                other.accuracy != accuracy ||
                other.evasion != evasion ||
                other.criticalRate != criticalRate ||
                other.atkSpd != atkSpd ||
                other.atkRange != atkRange ||
                other.movespd != movespd
            )
                return false;

            return true;
        }
    }

    /// <summary>
    /// References set in the inspector are kept, and only missing ones are looked up.
    /// CacheBaseStatus must run before the recalculation, which reads _baseStatus. That
    /// recalculation also replaces the inspector accuracy and evasion with the level-based values.
    /// </summary>
    private void Awake()
    {
        if (_statusEffectController == null)
        {
            _statusEffectController = GetComponent<Game.StatusEffects.StatusEffectController>();
        }

        if (_enemyController == null)
        {
            _enemyController = GetComponent<EnemyController>();
        }

        CacheBaseStatus();
        RecalculateStatusPreserveHpMp();
    }

    /// <summary>
    /// Effects without data are ignored. A stat modifier is scaled by stacks, added to statusAdd,
    /// and the live stats are rebuilt before FX spawn and the change notification.
    /// </summary>
    public void ApplyStatusEffect(Game.StatusEffects.AppliedStatusEffect effect)
    {
        if (effect?.Data == null)
        {
            return;
        }

        if (ShouldPresentStatusEffects)
        {
            // Runs before SpawnStatusEffectFx below, which reads effect.Data for its prefab.
            Game.StatusEffects.StatusEffectSkillResolver.HydrateVisualData(effect.Data);
        }

        if (effect.Data.IsStatModifier)
        {
            // RemoveStatusEffect recomputes this from the effect's Data and Stacks at removal
            // time. The delta it reverses matches this one only while those are unchanged.
            float magnitude = ResolveStatModifierValue(effect);
            ApplyStatModifier(effect.Data.addAttribute, magnitude, effect.Data.effectType);
            RecalculateStatusPreserveHpMp();
        }

        if (ShouldPresentStatusEffects)
        {
            SpawnStatusEffectFx(effect);
        }
        Game.GameManager.I?.E?.OnChangeEnemyStatusEffects(this);
    }

    /// <summary>
    /// Mirror of ApplyStatusEffect. It reverses the stat delta, rebuilds stats, destroys the
    /// tracked FX and notifies.
    /// </summary>
    public void RemoveStatusEffect(Game.StatusEffects.AppliedStatusEffect effect)
    {
        if (effect?.Data == null)
        {
            return;
        }

        if (effect.Data.IsStatModifier)
        {
            float magnitude = ResolveStatModifierValue(effect);
            RemoveStatModifier(effect.Data.addAttribute, magnitude, effect.Data.effectType);
            RecalculateStatusPreserveHpMp();
        }

        if (ShouldPresentStatusEffects)
        {
            RemoveStatusEffectFx(effect);
        }

        Game.GameManager.I?.E?.OnChangeEnemyStatusEffects(this);
    }

    /// <summary>
    /// Always true, so visual hydration and FX spawn and removal run on every apply and remove.
    /// </summary>
    private static bool ShouldPresentStatusEffects => true;

    /// <summary>
    /// Skipped for dead enemies. The value is multiplied by stacks, made positive and floored, with
    /// a minimum of 1 per tick. Example: 5% of base hp 250 is 12.5; with 2 stacks that is 25,
    /// giving 25. An absolute 0.4 floors to 0 and becomes 1. Effect types other than the two below
    /// do nothing.
    /// </summary>
    public void ApplyPeriodicTick(Game.StatusEffects.AppliedStatusEffect effect)
    {
        if (effect?.Data == null || !IsAlive)
        {
            return;
        }

        float rawValue = CalculateStatusEffectValue(effect.Data) * Mathf.Max(1, effect.Stacks);
        int rounded = Mathf.Max(1, Mathf.FloorToInt(Mathf.Abs(rawValue)));
        switch (effect.Data.effectType)
        {
            case Game.StatusEffects.StatusEffectType.DamageOverTime:
                // The source is passed only when it is a PlayerStatus, and otherwise as null.
                _enemyController?.ApplyPeriodicDamage(rounded, effect.Source as PlayerStatus);
                break;
            case Game.StatusEffects.StatusEffectType.HealOverTime:
                _enemyController?.ApplyPeriodicHeal(rounded);
                break;
        }
    }

    /// <summary>
    /// Returns whether the amount was applied. Zero or negative amounts are refused. Hp and none
    /// both heal through the controller, mp is capped at MaxMp, and every other attribute returns
    /// false.
    /// </summary>
    public bool ApplyInstantSupport(AddAttribute attribute, int amount)
    {
        if (amount <= 0)
        {
            return false;
        }

        switch (attribute)
        {
            case AddAttribute.hp:
                _enemyController?.ApplyPeriodicHeal(amount);
                return true;
            case AddAttribute.mp:
                status.mp = Mathf.Min(MaxMp, status.mp + amount);
                return true;
            default:
                if (attribute == AddAttribute.none)
                {
                    _enemyController?.ApplyPeriodicHeal(amount);
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Stat floors: atk and def at least 1, accuracy, evasion, critical rate and move speed at
    /// least 0, attack speed at least 0.01, attack range at least 0.1. HP and MP are not refilled,
    /// only clamped. Example: hp 80, a debuff cuts MaxHp to 60, so hp becomes 60. Removing the
    /// debuff restores MaxHp to 100 but hp stays 60.
    /// </summary>
    public void RecalculateStatusPreserveHpMp()
    {
        int currentHp = status.hp;
        int currentMp = status.mp;

        status.atk = Mathf.Max(1, _baseStatus.atk + statusAdd.atk);
        status.def = Mathf.Max(1, _baseStatus.def + statusAdd.def);
        status.accuracy = Mathf.Max(0, _baseStatus.accuracy + statusAdd.accuracy);
        status.evasion = Mathf.Max(0, _baseStatus.evasion + statusAdd.evasion);
        status.criticalRate = Mathf.Max(0, _baseStatus.criticalRate + statusAdd.criticalRate);
        status.atkSpd = Mathf.Max(0.01f, _baseStatus.atkSpd + statusAdd.atkSpd);
        status.atkRange = Mathf.Max(0.1f, _baseStatus.atkRange + statusAdd.atkRange);
        status.movespd = Mathf.Max(0f, _baseStatus.movespd + statusAdd.movespd);

        status.hp = Mathf.Clamp(currentHp, 0, MaxHp);
        status.mp = Mathf.Clamp(currentMp, 0, MaxMp);
    }

    /// <summary>
    /// Copies the current status fields as the base, except accuracy and evasion. Those are the
    /// level-based NPC stat plus the profile bonus, floored at 0: a base stat of 20 with bonus -3
    /// gives 17.
    /// </summary>
    private void CacheBaseStatus()
    {
        int baseStatAcc = Game.Combat.CombatAccuracyBalance.CalculateNpcBaseStat(LevelEnemy);

        _baseStatus = new Attribute
        {
            hp = status.hp,
            mp = status.mp,
            atk = status.atk,
            def = status.def,
            accuracy = Mathf.Max(0, baseStatAcc + accuracyProfileBonus),
            evasion = Mathf.Max(0, baseStatAcc + evasionProfileBonus),
            criticalRate = status.criticalRate,
            atkSpd = status.atkSpd,
            atkRange = status.atkRange,
            movespd = status.movespd
        };

        // Recreates the delta record if it is null, since every modifier path writes into it.
        if (statusAdd == null)
        {
            statusAdd = new SubAttribute();
        }
    }

    /// <summary>
    /// The input sign is discarded. Debuff makes the value negative, and any other effect type
    /// makes it positive. Float stats take the unrounded value, so only the six integer stats lose
    /// fractions. Attributes not listed, such as none, leave statusAdd unchanged.
    /// </summary>
    private void ApplyStatModifier(AddAttribute attribute, float magnitude, Game.StatusEffects.StatusEffectType effectType)
    {
        float signedMagnitude = (effectType == Game.StatusEffects.StatusEffectType.Debuff ? -1f : 1f) * Mathf.Abs(magnitude);
        // Integer stats truncate toward zero, so -2.5 becomes -2 and +2.5 becomes +2.
        int intMagnitude = (int)signedMagnitude;

        switch (attribute)
        {
            case AddAttribute.hp:
                statusAdd.hp += intMagnitude;
                break;
            case AddAttribute.mp:
                statusAdd.mp += intMagnitude;
                break;
            case AddAttribute.atk:
                statusAdd.atk += intMagnitude;
                break;
            case AddAttribute.def:
                statusAdd.def += intMagnitude;
                break;
            case AddAttribute.accuracy:
                statusAdd.accuracy += intMagnitude;
                break;
            case AddAttribute.evasion:
                statusAdd.evasion += intMagnitude;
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
        }
    }

    private void RemoveStatModifier(AddAttribute attribute, float magnitude, Game.StatusEffects.StatusEffectType effectType)
    {
        // Removal applies the opposite type with the same magnitude; because integer stats
        // truncate toward zero, a fractional value such as 2.5 adds 2 and then removes 2.
        var inverse = effectType == Game.StatusEffects.StatusEffectType.Debuff
            ? Game.StatusEffects.StatusEffectType.Buff
            : Game.StatusEffects.StatusEffectType.Debuff;
        ApplyStatModifier(attribute, magnitude, inverse);
    }

    /// <summary>
    /// An attribute of none uses hp as its percentage base. Percentage takes that share of the base
    /// value: 10% of base atk 40 gives 4. Absolute and any other value type return the raw
    /// magnitude.
    /// </summary>
    private float CalculateStatusEffectValue(Game.StatusEffects.StatusEffectData effectData)
    {
        AddAttribute sourceAttribute = effectData.addAttribute == AddAttribute.none ? AddAttribute.hp : effectData.addAttribute;
        float baseValue = GetStatusEffectBaseValue(sourceAttribute);

        return effectData.valueSkillType switch
        {
            ValueSkillType.Absolute => effectData.magnitude,
            ValueSkillType.Percentage => baseValue * (effectData.magnitude / 100f),
            _ => effectData.magnitude
        };
    }

    /// <summary>
    /// Zero or negative stacks count as one, so an effect always contributes at least its
    /// single-stack value.
    /// </summary>
    private float ResolveStatModifierValue(Game.StatusEffects.AppliedStatusEffect effect)
    {
        if (effect?.Data == null)
        {
            return 0f;
        }

        return CalculateStatusEffectValue(effect.Data) * Mathf.Max(1, effect.Stacks);
    }

    /// <summary>
    /// Reads _baseStatus rather than status, so percentage effects do not compound on modifiers
    /// already applied. Attributes not listed give 0.
    /// </summary>
    private float GetStatusEffectBaseValue(AddAttribute attribute)
    {
        return attribute switch
        {
            AddAttribute.hp => _baseStatus.hp,
            AddAttribute.mp => _baseStatus.mp,
            AddAttribute.atk => _baseStatus.atk,
            AddAttribute.def => _baseStatus.def,
            AddAttribute.accuracy => _baseStatus.accuracy,
            AddAttribute.evasion => _baseStatus.evasion,
            AddAttribute.criticalRate => _baseStatus.criticalRate,
            AddAttribute.atkSpd => _baseStatus.atkSpd,
            AddAttribute.atkRange => _baseStatus.atkRange,
            AddAttribute.moveSpd => _baseStatus.movespd,
            _ => 0f
        };
    }

    /// <summary>
    /// Nothing spawns when the data has no applyFx prefab, or when a live instance already exists
    /// for the key. A destroyed instance counts as null and is replaced. The FX is parented to the
    /// anchor at its local origin. With a blank key it is spawned but not tracked, so
    /// RemoveStatusEffectFx will not find it.
    /// </summary>
    private void SpawnStatusEffectFx(Game.StatusEffects.AppliedStatusEffect effect)
    {
        GameObject fxPrefab = effect?.Data?.applyFx;
        if (fxPrefab == null)
        {
            return;
        }

        string fxKey = GetStatusEffectFxKey(effect);
        if (!string.IsNullOrWhiteSpace(fxKey)
            && _activeStatusEffectFx.TryGetValue(fxKey, out GameObject activeFx)
            && activeFx != null)
        {
            return;
        }

        GameObject fxInstance = PurrNet.UnityProxy.Instantiate(fxPrefab, StatusEffectAnchor);
        fxInstance.transform.localPosition = Vector3.zero;
        fxInstance.transform.localRotation = Quaternion.identity;
        if (!string.IsNullOrWhiteSpace(fxKey))
        {
            _activeStatusEffectFx[fxKey] = fxInstance;
        }
    }

    /// <summary>
    /// The dictionary entry is dropped even when its instance has already been destroyed elsewhere.
    /// </summary>
    private void RemoveStatusEffectFx(Game.StatusEffects.AppliedStatusEffect effect)
    {
        string fxKey = GetStatusEffectFxKey(effect);
        if (string.IsNullOrWhiteSpace(fxKey) || !_activeStatusEffectFx.TryGetValue(fxKey, out GameObject fxInstance))
        {
            return;
        }

        if (fxInstance != null)
        {
            PurrNet.UnityProxy.Destroy(fxInstance);
        }

        _activeStatusEffectFx.Remove(fxKey);
    }

    /// <summary>
    /// RuntimeId wins when set. Otherwise the key joins source instance id, skill id (0 when data
    /// is missing) and effect type, so effects that share all three share one FX. A null effect
    /// gives an empty key, which callers treat as untracked.
    /// </summary>
    private static string GetStatusEffectFxKey(Game.StatusEffects.AppliedStatusEffect effect)
    {
        if (effect == null)
        {
            return string.Empty;
        }

        return string.IsNullOrWhiteSpace(effect.RuntimeId)
            ? $"StatusEffectFx_{effect.SourceInstanceId}_{effect.Data?.sourceSkillId ?? 0}_{effect.Data?.effectType}"
            : effect.RuntimeId;
    }

    // --- Experience ---
    public int ExpGive => CalculateExperience();
    public float MultipleExp => GetMonsterGradeBonus();

    // --- Damage Scaling ---
    public float WeaponModifier => BasePower * LevelFactor;

    /// <summary>
    /// Stays at 1 up to level 20, then grows linearly, reaching 2 at level 40.
    /// </summary>
    private float LevelFactor => Mathf.Max(1f, (float)LevelEnemy / 20f);
    private float BasePower => LevelEnemy * 10f * MultipleExp;

    /// <summary>
    /// Level is raised to the server-configured exponent, then scaled by baseExpMax and grade.
    /// Example: exponent 1.5, level 4, Normal gives 4^1.5 = 8, and 25*8 = 200. A result that rounds
    /// to 0, as at level 0, becomes 1.
    /// </summary>
    private int CalculateExperience()
    {
        float difficultyScale = Server.Config.ServerBalanceConfigBridge.Current.EnemyExpDifficulty;
        float levelFactor = Mathf.Pow(LevelEnemy, difficultyScale);
        float exp = baseExpMax * levelFactor * MultipleExp;
        return Mathf.Max(1, Mathf.RoundToInt(exp));
    }

    /// <summary>
    /// Shared by experience and damage scaling. Grades not listed get 1.
    /// </summary>
    private float GetMonsterGradeBonus()
    {
        return monsterGrade switch
        {
            MonsterGrade.Normal => 1f,
            MonsterGrade.X2 => 1.5f,
            MonsterGrade.X4 => 2f,
            MonsterGrade.Leader => 1.2f,
            MonsterGrade.RaidBoss => 3f,
            _ => 1f
        };
    }
}
