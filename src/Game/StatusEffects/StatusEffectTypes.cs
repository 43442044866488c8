/*
 * Status effect enums cover the effect kind, the single target kind, the stack mode and a
 * combinable target mask. They also define the contract an affected object implements: it reports
 * whether it is alive, gives an anchor transform, and receives apply, remove and periodic-tick
 * calls.
 */
namespace Game.StatusEffects
{
    using UnityEngine;

    public enum StatusEffectType
    {
        Buff,
        Debuff,
        DamageOverTime,
        HealOverTime
    }

    public enum StatusEffectTargetType
    {
        Self,
        Enemy,
        Ally
    }

    public enum StatusEffectStackMode
    {
        RefreshDuration,
        IgnoreIfExists,
        Stack
    }

    /// <summary>
    /// Each bit is 1 &lt;&lt; the matching StatusEffectTargetType value (Self 0 gives 1, Enemy 1
    /// gives 2, Ally 2 gives 4), so a mask can combine targets; for example, Self | Ally is 5.
    /// </summary>
    [System.Flags]
    public enum StatusEffectTargetMask
    {
        None = 0,
        Self = 1 << 0,
        Enemy = 1 << 1,
        Ally = 1 << 2
    }

    public interface IStatusEffectTarget
    {
        bool IsAlive { get; }
        Transform StatusEffectAnchor { get; }
        void ApplyStatusEffect(AppliedStatusEffect effect);
        void RemoveStatusEffect(AppliedStatusEffect effect);
        void ApplyPeriodicTick(AppliedStatusEffect effect);
    }
}
