/*
 * Holds one stored hero's lobby status as an immutable value. Only the constructor sets the fields
 * of this readonly struct, so a snapshot never changes after it is built and can be passed around
 * as a self-contained copy.
 */
namespace Player.Controller
{
    /// <summary>
    /// A stored hero's status as the lobby shows it, built by PlayerStatus.CreateLobbySnapshot:
    /// vitals, the experience fraction, base stats and combat stats with and without equipment.
    /// </summary>
    public readonly struct HeroStatusSnapshot
    {
        /// <summary>
        /// The default value: HasHero is false and every other field is 0.
        /// </summary>
        public static readonly HeroStatusSnapshot Empty = default;

        public readonly bool HasHero;
        public readonly int Level;
        public readonly int CurrentHp;
        public readonly int MaxHp;
        public readonly int CurrentMp;
        public readonly int MaxMp;
        public readonly float ExpPercent;
        public readonly int Sp;
        public readonly int Strength;
        public readonly int Dexterity;
        public readonly int Constitution;
        public readonly int Intelligence;
        public readonly int Wit;
        public readonly int Mental;
        /// <summary>
        /// Attack through MoveSpeed pair one-to-one, in the same order, with BaseAttack through
        /// BaseMoveSpeed.
        /// </summary>
        public readonly int Attack;
        public readonly int Defense;
        public readonly int Accuracy;
        public readonly int Evasion;
        public readonly float CriticalRate;
        public readonly float AttackSpeed;
        public readonly float AttackRange;
        public readonly float MoveSpeed;
        public readonly int BaseAttack;
        public readonly int BaseDefense;
        public readonly int BaseAccuracy;
        public readonly int BaseEvasion;
        public readonly float BaseCriticalRate;
        public readonly float BaseAttackSpeed;
        public readonly float BaseAttackRange;
        public readonly float BaseMoveSpeed;

        /// <summary>
        /// Arguments are positional and follow field order. The eleven ints from sp to evasion have
        /// the same type, so swapping two of them still compiles without error, and callers must
        /// keep this exact order.
        /// </summary>
        public HeroStatusSnapshot(bool hasHero, int level, int currentHp, int maxHp, int currentMp, int maxMp,
            float expPercent, int sp, int strength, int dexterity, int constitution, int intelligence, int wit,
            int mental, int attack, int defense, int accuracy, int evasion, float criticalRate, float attackSpeed,
            float attackRange, float moveSpeed, int baseAttack, int baseDefense, int baseAccuracy, int baseEvasion,
            float baseCriticalRate, float baseAttackSpeed, float baseAttackRange, float baseMoveSpeed)
        {
            HasHero = hasHero;
            Level = level;
            CurrentHp = currentHp;
            MaxHp = maxHp;
            CurrentMp = currentMp;
            MaxMp = maxMp;
            ExpPercent = expPercent;
            Sp = sp;
            Strength = strength;
            Dexterity = dexterity;
            Constitution = constitution;
            Intelligence = intelligence;
            Wit = wit;
            Mental = mental;
            Attack = attack;
            Defense = defense;
            Accuracy = accuracy;
            Evasion = evasion;
            CriticalRate = criticalRate;
            AttackSpeed = attackSpeed;
            AttackRange = attackRange;
            MoveSpeed = moveSpeed;
            BaseAttack = baseAttack;
            BaseDefense = baseDefense;
            BaseAccuracy = baseAccuracy;
            BaseEvasion = baseEvasion;
            BaseCriticalRate = baseCriticalRate;
            BaseAttackSpeed = baseAttackSpeed;
            BaseAttackRange = baseAttackRange;
            BaseMoveSpeed = baseMoveSpeed;
        }
    }
}
