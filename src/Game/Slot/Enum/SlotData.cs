/*
 * Item and character enums for equipment slots, weapon and armor kinds, classes, grades,
 * consumables and recipes. Most start with a Null or None member at 0, so a zeroed field reads as
 * no selection. ClassType is the exception: it sets None to -1. BottleType mixes explicit codes
 * with implicit ones.
 */
namespace Game.Slot.Enum
{
    public enum EquipmentType
    {
        Null,
        Head_Gear,
        Armor,
        Shoes,
        Necklace,
        Left_Hand,
        Right_Hand,
        Two_Hand,
        Gloves,
        Shoulder,
        Bracelet,
        Belt,
        Ring
    }

    /// <summary>
    /// Sword 1 to Bow 4 follow the same order as the SkillWeaponRequirement flag bits, so a value v
    /// lines up with the flag 1 &lt;&lt; (v - 1); for example, Dagger 3 maps to 4.
    /// </summary>
    public enum WeaponType
    {
        Null,
        Sword,
        Staff,
        Dagger,
        Bow,
    }

    /// <summary>
    /// This follows the same pattern as WeaponType: Heavy 1, Light 2 and Robe 3 line up with the
    /// SkillArmorRequirement flags 1, 2 and 4.
    /// </summary>
    public enum ArmorType
    {
        Null,
        Heavy,
        Light,
        Robe,
    }

    public enum ClassType
    {
        /// <summary>
        /// Setting None to -1 shifts the classes to Swordman 0 through Thief 4, so
        /// default(ClassType) is Swordman, not None.
        /// </summary>
        None = -1,
        Swordman,   // Мечник
        Archer,     // Лучник
        Mage,       // Маг
        Monk,       // Монах
        Thief       // Вор
    }

    public enum ItemGrade
    {
        NoGrade,
        DGrade,
        CGrade,
        BGrade,
        AGrade
    }

    public enum BottleType
    {
        Null,
        SmallHp = 3001,
        MidHp = 3002,
        BigHp = 3003,
        SmallMp = 3004,
        MidMp = 3005,
        BigMp = 3006,
        MoveSpeedSmall = 3007,
        MoveSpeed = 3008,
        MoveSpeedBig = 3009,
        EvationSmall = 3010,
        Evation = 3011,
        EvationBig = 3012,
        AlacritySmall = 3013,
        Alacrity = 3014,
        AlacrityBig = 3015,
        AccuracySmall = 3016,
        Accuracy = 3017,
        AccuracyBig = 3018,
        SmallAtkRange = 3019,
        AtkRange = 3020,
        SmallOverExp = 3021,
        OverExp = 3022,
        BigOverExp = 3023,
        SmallRewardExp = 3024,
        RewardExp = 3025,
        BigRewardExp = 3026,
        SmallRewardSp = 3027,
        RewardSp = 3028,
        BigRewardSp = 3029,
        ScrollOfEscape = 5001,
        BlessedScrollOfEscape = 5002,
        Antidote = 3030,
        Bandage = 3031,
        /// <summary>
        /// These last three have no explicit code, so they continue from Bandage 3031 as 3032, 3033
        /// and 3034. Null stays 0.
        /// </summary>
        HpFull,
        SmallCashUp,
        CashUp
    }

    public enum RecipeType
    {
        /// <summary>
        /// The recipes count up implicitly from None 0, so Armor_60 is 1 and Decoration_100 is 12.
        /// </summary>
        None = 0,
        Armor_60,
        Armor_80,
        Armor_90,
        Armor_100,
        Weapon_60,
        Weapon_80,
        Weapon_90,
        Weapon_100,
        Decoration_60,
        Decoration_80,
        Decoration_90,
        Decoration_100,
    }
}
