/*
 * Static tuning rules that turn level, dexterity and equipment values into accuracy figures for
 * players and NPCs, and weapon-type accuracy offsets. Each method is pure and independent.
 */
using Game.Slot.Enum;
using UnityEngine;

namespace Game.Combat
{
    /// <summary>
    /// 命中 값이 큰 음수로 남는 저레벨 체감을 줄이기 위한 명중 보정 상수 정책.
    /// </summary>
    public static class CombatAccuracyBalance
    {
        private const float DexterityScale = 6f;
        private const int DefaultNpcDexterityBase = 31;
        private const float LegacyEquipmentBonusDivisor = 4f;
        private const int MaxEquipmentBonusPerItem = 5;
        private const int MaxTotalEquipmentBonus = 8;

        public static int CalculatePlayerBaseStat(int level, int dexterity)
        {
            int normalizedLevel = Mathf.Max(1, level);
            int normalizedDex = Mathf.Max(0, dexterity);
            // Dexterity grows with its square root, so gains shrink; level 10 with dexterity 25
            // gives 10 + round(5 × 6) = 40.
            int dexBonus = Mathf.RoundToInt(Mathf.Sqrt(normalizedDex) * DexterityScale);
            return normalizedLevel + dexBonus;
        }

        public static int CalculateNpcBaseStat(int level)
        {
            // NPCs get a fixed 31 instead of a dexterity term; level 10 gives 41.
            return Mathf.Max(1, level) + DefaultNpcDexterityBase;
        }

        public static int ScaleEquipmentBonus(int legacyBonus)
        {
            if (legacyBonus == 0)
            {
                return 0;
            }

            int direction = legacyBonus < 0 ? -1 : 1;
            // The magnitude is a quarter rounded up and kept within 1..5, with the sign kept: 10
            // becomes 3, -1 becomes -1, 30 becomes 5.
            int scaledMagnitude = Mathf.CeilToInt(Mathf.Abs(legacyBonus) / LegacyEquipmentBonusDivisor);
            return direction * Mathf.Clamp(scaledMagnitude, 1, MaxEquipmentBonusPerItem);
        }

        public static int ClampEquipmentTotal(int bonus)
        {
            // Limits the summed equipment bonus to -8..8.
            return Mathf.Clamp(bonus, -MaxTotalEquipmentBonus, MaxTotalEquipmentBonus);
        }

        public static int GetWeaponAccuracyBonus(WeaponType weaponType)
        {
            switch (weaponType)
            {
                case WeaponType.Bow:
                    return -4;
                case WeaponType.Dagger:
                    return -4;
                case WeaponType.Staff:
                    return 5;
                default:
                    return 0;
            }
        }
    }
}
