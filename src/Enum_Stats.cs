/*
 * Defines serialisable stat containers. Every class except SumKillEnemy implements IPurrEquatable
 * with a field-by-field PurrEquals. StatusGrowth, SumAttribute and SumEquip share the same ten
 * fields: four float rates and six int values. Attribute adds level, experience and sp to that
 * set, and SubAttribute adds a float experience rate. SpAttribute keeps base, level and per-level
 * groups of the eight combat values.
 */
using PurrNet.Packing;
using System;
using UnityEngine;

/// <summary>
/// Has the same fields as SumAttribute and SumEquip but is a separate type, so values cannot be
/// passed between them without copying.
/// </summary>
[System.Serializable]
public class StatusGrowth : IPurrEquatable<StatusGrowth>
{
    public float criticalRate;
    public float atkSpd;
    public float atkRange;
    public float movespd;
    public int hp;
    public int mp;
    public int atk;
    public int def;
    public int accuracy;
    public int evasion;

    public bool PurrEquals(StatusGrowth other)
    {
        // Floats are compared exactly, so 0.1f + 0.2f stored here is not equal to a stored 0.3f.
        return other.criticalRate == criticalRate
            && other.atkSpd == atkSpd
            && other.atkRange == atkRange
            && other.movespd == movespd
            && other.hp == hp
            && other.mp == mp
            && other.atk == atk
            && other.def == def
            && other.accuracy == accuracy
            && other.evasion == evasion;
    }
}

/// <summary>
/// Extends the StatusGrowth field set with lv, exp and sp, all of which take part in equality.
/// </summary>
[System.Serializable]
public class Attribute : IPurrEquatable<Attribute>
{
    public float criticalRate;
    public float atkSpd;
    public float atkRange;
    public float movespd;
    public int lv;
    public int hp;
    public int mp;
    public int atk;
    public int def;
    public int accuracy;
    public int evasion;
    public int exp;
    public int sp;

    public bool PurrEquals(Attribute other)
    {
        return other.criticalRate == criticalRate
            && other.atkSpd == atkSpd
            && other.atkRange == atkRange
            && other.movespd == movespd
            && other.lv == lv
            && other.hp == hp
            && other.mp == mp
            && other.atk == atk
            && other.def == def
            && other.accuracy == accuracy
            && other.evasion == evasion
            && other.exp == exp
            && other.sp == sp;
    }
}

/// <summary>
/// Holds three parallel groups of the same eight values: four int stats and four float rates. They
/// are the base values, the level values and the base-for-level values.
/// </summary>
[System.Serializable]
public class SpAttribute : IPurrEquatable<SpAttribute>
{
    public int baseAtk;
    public int baseDef;
    public int baseAccuracy;
    public int baseEvasion;

    public float baseCriticalRate;
    public float baseAttackSpeed;
    public float baseAttackRange;
    public float baseMoveSpeed;

    public int levelAtk;
    public int levelDef;
    public int levelAccuracy;
    public int levelEvasion;

    public float levelCriticalRate;
    public float levelAttackSpeed;
    public float levelAttackRange;
    public float levelMoveSpeed;

    public int baseAtkForLevel;
    public int baseDefForLevel;
    public int baseAccuracyForLevel;
    public int baseEvasionForLevel;

    public float baseCriticalRateForLevel;
    public float baseAttackSpeedForLevel;
    public float baseAttackRangeForLevel;
    public float baseMoveSpeedForLevel;

    public bool PurrEquals(SpAttribute other)
    {
        // Checks all twenty-four fields in group order, stopping at the first mismatch.
        return other.baseAtk == baseAtk
            && other.baseDef == baseDef
            && other.baseAccuracy == baseAccuracy
            && other.baseEvasion == baseEvasion
            && other.baseCriticalRate == baseCriticalRate
            && other.baseAttackSpeed == baseAttackSpeed
            && other.baseAttackRange == baseAttackRange
            && other.baseMoveSpeed == baseMoveSpeed
            && other.levelAtk == levelAtk
            && other.levelDef == levelDef
            && other.levelAccuracy == levelAccuracy
            && other.levelEvasion == levelEvasion
            && other.levelCriticalRate == levelCriticalRate
            && other.levelAttackSpeed == levelAttackSpeed
            && other.levelAttackRange == levelAttackRange
            && other.levelMoveSpeed == levelMoveSpeed
            && other.baseAtkForLevel == baseAtkForLevel
            && other.baseDefForLevel == baseDefForLevel
            && other.baseAccuracyForLevel == baseAccuracyForLevel
            && other.baseEvasionForLevel == baseEvasionForLevel
            && other.baseCriticalRateForLevel == baseCriticalRateForLevel
            && other.baseAttackSpeedForLevel == baseAttackSpeedForLevel
            && other.baseAttackRangeForLevel == baseAttackRangeForLevel
            && other.baseMoveSpeedForLevel == baseMoveSpeedForLevel;
    }
}

/// <summary>
/// Differs from the shared ten-field set only by the extra float expRate.
/// </summary>
[System.Serializable]
public class SubAttribute : IPurrEquatable<SubAttribute>
{
    public float criticalRate;
    public float atkSpd;
    public float atkRange;
    public float movespd;
    public float expRate;
    public int hp;
    public int mp;
    public int atk;
    public int def;
    public int accuracy;
    public int evasion;

    public bool PurrEquals(SubAttribute other)
    {
        return other.criticalRate == criticalRate
            && other.atkSpd == atkSpd
            && other.atkRange == atkRange
            && other.movespd == movespd
            && other.expRate == expRate
            && other.hp == hp
            && other.mp == mp
            && other.atk == atk
            && other.def == def
            && other.accuracy == accuracy
            && other.evasion == evasion;
    }
}

/// <summary>
/// Has the same fields as StatusGrowth, kept as its own type.
/// </summary>
[System.Serializable]
public class SumAttribute : IPurrEquatable<SumAttribute>
{
    public float criticalRate;
    public float atkSpd;
    public float atkRange;
    public float movespd;
    public int hp;
    public int mp;
    public int atk;
    public int def;
    public int accuracy;
    public int evasion;

    public bool PurrEquals(SumAttribute other)
    {
        return other.criticalRate == criticalRate
            && other.atkSpd == atkSpd
            && other.atkRange == atkRange
            && other.movespd == movespd
            && other.hp == hp
            && other.mp == mp
            && other.atk == atk
            && other.def == def
            && other.accuracy == accuracy
            && other.evasion == evasion;
    }
}

/// <summary>
/// Has the same ten fields again, with its own PurrEquals.
/// </summary>
[System.Serializable]
public class SumEquip : IPurrEquatable<SumEquip>
{
    public float criticalRate;
    public float atkSpd;
    public float atkRange;
    public float movespd;
    public int hp;
    public int mp;
    public int atk;
    public int def;
    public int accuracy;
    public int evasion;

    public bool PurrEquals(SumEquip other)
    {
        return other.criticalRate == criticalRate
            && other.atkSpd == atkSpd
            && other.atkRange == atkRange
            && other.movespd == movespd
            && other.hp == hp
            && other.mp == mp
            && other.atk == atk
            && other.def == def
            && other.accuracy == accuracy
            && other.evasion == evasion;
    }
}

/// <summary>
/// The only class here that does not implement IPurrEquatable. It has just two counters.
/// </summary>
[System.Serializable]
public class SumKillEnemy
{
    public int killCount;
    public int killHPCount;
}
