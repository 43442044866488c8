using Game.Slot.Enum;
using Menu;
using UnityEngine;

namespace Game.Combat
{
    /// <summary>
    /// 릿지니지・오리진 딜 계산 기반 데미지 계산기.
    /// C# 구조에는 이미 Attack → AttackPower로 변환된 값을 전달한다는 전제로 작성.
    /// (원문의 Attack/공격력 입력 = 본 구조의 AttackPower)
    /// 명중/회피/치명의 StatusEffect 배율·퍼센트는 적용하지 않는다.
    /// 고급 방어구의 고정·계수 치피감은 ΣDR 이 아니라 이 함수 바깥에서 붙인다.
    /// </summary>
    public static class LineageDamageFormula
    {
        private const float MeleeConstant = 76f;   // 검·단검·둔기
        private const float RangedConstant = 76f;  // 원거리

        private const float BaseHitChance = 0.8f;   // 기본 명중확률
        private const float HitChancePerPoint = 0.02f;  // 명중-회피 1당 증가
        private const float MinHitChance = 0.2f;
        private const float MaxHitChance = 0.98f;

        private const float CriticalChanceCapValue = 200f;    // 치명확률 계산식 Min(200, 치명 수치)
        private const float CriticalChanceDivisor = 500f;     // Min(200, 치명) / 500

        private const float SwordBaseCriticalValue = 80f;
        private const float StaffBaseCriticalValue = 40f;
        private const float DaggerBaseCriticalValue = 120f;
        private const float BowBaseCriticalValue = 120f;
        private const float DefaultBaseCriticalValue = 40f;

        /// <summary>
        /// 자동공격 데미지 = 무기 상수 × 공격력 / 방어력(최소 1) × 데미지 배율.
        /// </summary>
        public static float CalculateAutoAttackDamage(float attack, int defense, float damageMultiplier, Item weapon)
        {
            // Defense is floored at 1 to avoid dividing by zero, and negative attack or multiplier
            // give 0 damage. Example: 76 × 100 / 50 × 1.5 = 228.
            int safeDefense = Mathf.Max(1, defense);
            float constant = GetAutoAttackConstant(weapon);
            return constant * Mathf.Max(0f, attack) / safeDefense
                   * Mathf.Max(0f, damageMultiplier);
        }

        public static float GetAutoAttackConstant(Item weapon)
        {
            WeaponType weaponType = ResolveWeaponType(weapon);
            // Both constants are currently 76, so the weapon type does not change auto-attack
            // damage yet.
            return weaponType == WeaponType.Bow ? RangedConstant : MeleeConstant;
        }

        /// <summary>
        /// 명중 확률 0~1.
        /// </summary>
        public static float CalculateHitChance01(float accuracy, float evasion)
        {
            float delta = accuracy - evasion;
            // Each point of accuracy over evasion adds 2%. Example: accuracy 10 vs evasion 0 gives
            // 1.0, clamped to 0.98; equal values give 0.8. The chance never falls below 0.2.
            float chance = BaseHitChance + delta * HitChancePerPoint;
            return Mathf.Clamp(chance, MinHitChance, MaxHitChance);
        }

        /// <summary>
        /// 명중/회피 판정. true=명중.
        /// </summary>
        public static bool RollHit(float accuracy, float evasion)
        {
            // Uses <= while RollCritical uses <. Random.value can return 1.0, and since the chance
            // is capped at 0.98 hits can still miss.
            return Random.value <= CalculateHitChance01(accuracy, evasion);
        }

        /// <summary>
        /// 치명 수치(무기 기본 + 스탯 보너스). 치명 퍼센트 보정은 계산하지 않는다.
        /// </summary>
        public static float CalculateCriticalValue(float criticalBonus, Item weapon)
        {
            return CalculateCriticalValue(criticalBonus, ResolveWeaponType(weapon));
        }

        public static float CalculateCriticalValue(float criticalBonus, WeaponType weaponType)
        {
            return Mathf.Max(0f, criticalBonus) + GetWeaponBaseCriticalValue(weaponType);
        }

        /// <summary>
        /// 치명 확률 0~1.
        /// </summary>
        public static float CalculateCriticalChance01(float criticalValue)
        {
            // Critical value is capped at 200, so the highest chance is 200/500 = 40%. Example:
            // dagger base 120 plus bonus 30 gives 150/500 = 30%.
            return Mathf.Clamp01(Mathf.Min(CriticalChanceCapValue,
                       Mathf.Max(0f, criticalValue)) / CriticalChanceDivisor);
        }

        /// <summary>
        /// 치명 발동 여부. 치명 퍼센트 보정은 계산하지 않는다.
        /// </summary>
        public static bool RollCritical(float criticalBonus, Item weapon)
        {
            return RollCritical(criticalBonus, ResolveWeaponType(weapon));
        }

        public static bool RollCritical(float criticalBonus, WeaponType weaponType)
        {
            float criticalValue = CalculateCriticalValue(criticalBonus, weaponType);
            return Random.value < CalculateCriticalChance01(criticalValue);
        }

        public static float GetWeaponBaseCriticalValue(Item weapon)
        {
            return GetWeaponBaseCriticalValue(ResolveWeaponType(weapon));
        }

        public static float GetWeaponBaseCriticalValue(WeaponType weaponType)
        {
            return weaponType switch
            {
                WeaponType.Sword => SwordBaseCriticalValue,
                WeaponType.Staff => StaffBaseCriticalValue,
                WeaponType.Dagger => DaggerBaseCriticalValue,
                WeaponType.Bow => BowBaseCriticalValue,
                _ => DefaultBaseCriticalValue,
            };
        }

        public static WeaponType ResolveWeaponType(Item weapon)
        {
            if (weapon == null)
            {
                // A null weapon maps to WeaponType.Null, which gets the default critical base of
                // 40 and the melee constant.
                return WeaponType.Null;
            }

            return weapon.weaponType;
        }
    }
}
