using Game.Slot.Enum;
using System;

namespace Game.Skill
{
    /// <summary>
    /// A flags enum, so several weapons can be allowed at once; Any is 0, which means no
    /// restriction.
    /// </summary>
    [Flags]
    public enum SkillWeaponRequirement
    {
        /// <summary>
        /// Example: Sword | Bow gives 9; a test with HasFlag(Any) is always true, because Any is 0.
        /// </summary>
        Any = 0,
        /// <summary>
        /// The bit order differs from WeaponType, where Sword is 1 and Bow is 4, so converting
        /// between the two needs a shift: the flag is 1 &lt;&lt; (WeaponType - 1).
        /// </summary>
        Sword = 1 << 0,
        Staff = 1 << 1,
        Dagger = 1 << 2,
        Bow = 1 << 3
    }

    /// <summary>
    /// The same flag scheme as weapons; the flag for an ArmorType is 1 &lt;&lt; (ArmorType - 1).
    /// </summary>
    [Flags]
    public enum SkillArmorRequirement
    {
        Any = 0,
        Heavy = 1 << 0,
        Light = 1 << 1,
        Robe = 1 << 2
    }
}

namespace Game.Skill.Enum
{
    /// <summary>
    /// Тип умения скилла
    /// </summary>
    public enum SkillType
    {
        Active,
        Passive,
        Buff,
        Command
    }

    /// <summary>
    /// Тип умения когда срабатывает скилл
    /// нажал на монстра выбрал , один монстр, все рядом
    /// </summary>
    public enum TargetSkill
    {
        SingleTarget,
        MultipleTarget
    }

    /// <summary>
    /// Тип значения, чтобы указать, является ли значение абсолютным или в процентах
    /// </summary>
    public enum ValueSkillType
    {
        Absolute,
        Percentage
    }

    /// <summary>
    /// Тип умения моментально, только при попадании по цели, возвожно другие типы в будущем
    /// </summary>
    public enum SkillTypeUsed
    {
        LockTarget,
        FreeTarget,
        Instance
    }

    /// <summary>
    /// Каждый тип поддержки на своё отдельное действие 1 бафф на статусы, 2 лечения ХП, МП и т.п 3 вспомогатель который можно использовать без цели и в ауре
    /// </summary>
    public enum SupportActionType
    {
        /// <summary>
        /// Starts at 1, so the default value 0 of this type is not a valid action.
        /// </summary>
        StatusEffect = 1,
        InstantHeal = 2,
        Utility = 3
    }

    /// <summary>
    /// У скилла который только для заклинания, только три типа, бафф, хил и основной скилл
    /// </summary>
    public enum SkillTypeSupport
    {
        Buff,
        Heal,
        Main
    }

    /// <summary>
    /// The values 5 and 6 are skipped; they are not shown as reserved, but reusing them could clash
    /// with stored or sent command numbers.
    /// </summary>
    public enum PlayerCommandType
    {
        None = 0,
        Attack = 1,
        PickUp = 2,
        NextTarget = 3,
        PartyInvite = 4,
        PartyLeave = 7,
        PartyKick = 8,
        PartyTransferLeader = 9,
        PlayerTradeSell = 10,
        PlayerTradeBuy = 11
    }
}
