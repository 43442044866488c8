/*
 * Holds serialisable, inspector-tuned coefficients that relate character attributes to derived
 * combat values, together with the reference attribute values and level they are measured from.
 * STR, DEX, CON and MEN each get multiplier-style factors, and DEX also gets two per-delta
 * additive values. PurrEquals compares all fifteen fields by exact equality.
 */
using PurrNet.Packing;
using System;
using UnityEngine;

[Serializable]
public class CharacterStatInfluence : IPurrEquatable<CharacterStatInfluence>
{
    /// <summary>
    /// These defaults equal the STR, DEX, CON and MEN of CharacterStats.CreateHumanFighter.
    /// </summary>
    [Header("Reference Stats")]
    public int referenceStr = 40;
    public int referenceDex = 30;
    public int referenceCon = 43;
    public int referenceMen = 25;

    [Header("Reference Level")]
    public int referenceLevel = 1;

    [Header("STR")]
    public float physicalAttackModifierPerStr = 1.036f;

    [Header("DEX")]
    public float attackSpeedModifierPerDex = 1.009f;
    public float physicalCriticalRateModifierPerDex = 1.009f;
    public float moveSpeedModifierPerDex = 1.009f;
    public float accuracyPerDexDelta = 0.5f;
    public float evasionPerDexDelta = 0.5f;

    [Header("CON")]
    public float hpModifierPerCon = 1.03f;
    public float hpRegenModifierPerCon = 1.03f;

    [Header("MEN")]
    public float mpModifierPerMen = 1.01f;
    public float mpRegenModifierPerMen = 1.01f;

    public bool PurrEquals(CharacterStatInfluence other)
    {
        // Floats are compared with ==, so values that differ only by rounding count as unequal.
        return other.referenceStr == referenceStr
            && other.referenceDex == referenceDex
            && other.referenceCon == referenceCon
            && other.referenceMen == referenceMen
            && other.referenceLevel == referenceLevel
            && other.physicalAttackModifierPerStr == physicalAttackModifierPerStr
            && other.attackSpeedModifierPerDex == attackSpeedModifierPerDex
            && other.physicalCriticalRateModifierPerDex == physicalCriticalRateModifierPerDex
            && other.moveSpeedModifierPerDex == moveSpeedModifierPerDex
            && other.accuracyPerDexDelta == accuracyPerDexDelta
            && other.evasionPerDexDelta == evasionPerDexDelta
            && other.hpModifierPerCon == hpModifierPerCon
            && other.hpRegenModifierPerCon == hpRegenModifierPerCon
            && other.mpModifierPerMen == mpModifierPerMen
            && other.mpRegenModifierPerMen == mpRegenModifierPerMen;
    }
}
