using System;
using UnityEngine;

namespace Tools
{
    public class BitmaskHelper
    {
        /// <summary>
        /// Проверка бита в битовой маске.
        /// </summary>
        public static bool Get(uint bitmask, int bitIndex)
        {
            // Only bits 0 to 31 exist in a uint; larger shifts would wrap around instead of
            // failing.
            if (bitIndex < 0 || bitIndex >= 32)
                throw new ArgumentOutOfRangeException(nameof(bitIndex));

            return (bitmask & (1u << bitIndex)) != 0;
        }

        /// <summary>
        /// Установка или сброс бита в битовой маске.
        /// </summary>
        public static void Set(ref uint bitmask, int bitIndex, bool value)
        {
            if (bitIndex < 0 || bitIndex >= 32)
                throw new ArgumentOutOfRangeException(nameof(bitIndex));

            if (value)
                bitmask |= (1u << bitIndex);
            else
                bitmask &= ~(1u << bitIndex);
        }

        /// <summary>
        /// Возвращает новое значение маски с установленным битом.
        /// </summary>
        public static uint Set(uint bitmask, int bitIndex, bool value)
        {
            // Works on the copy of the parameter, so the caller's value is unchanged and the
            // result is returned.
            Set(ref bitmask, bitIndex, value);
            return bitmask;
        }
    }
}
