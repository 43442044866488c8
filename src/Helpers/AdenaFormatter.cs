/*
 * Turns currency amounts into short labels with a magnitude suffix and picks a color for each
 * power-of-ten band, and SetText applies both to a TextMeshPro label.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Helpers
{
    public static class AdenaFormatter
    {
        private static readonly Color32 BaseAmountColor = new(255, 255, 255, 255);
        private static readonly Color32 ThousandsAmountColor = new(255, 230, 80, 255);
        private static readonly Color32 TenThousandsAmountColor = new(255, 160, 40, 255);
        private static readonly Color32 HundredThousandsAmountColor = new(190, 255, 60, 255);
        private static readonly Color32 MillionsAmountColor = new(50, 230, 80, 255);
        private static readonly Color32 TenMillionsAmountColor = new(40, 220, 210, 255);
        private static readonly Color32 HundredMillionsAmountColor = new(70, 140, 255, 255);
        private static readonly Color32 BillionsAmountColor = new(240, 70, 220, 255);

        /// <summary>
        /// Amounts under 1000, negatives included, print raw with the "a" suffix; larger ones are
        /// divided down and printed with up to two decimals using invariant culture, so 1_500 gives
        /// "1.5k" and 1_234_567 gives "1.23m". Rounding can pass the next band: 999_999 gives
        /// 999.999, which formats as "1000k".
        /// </summary>
        public static string FormatAdena(long amount)
        {
            string postfix = "a";

            if (amount < 1000)
            {
                return amount.ToString() + postfix;
            }

            double formatted = amount;

            if (amount >= 1_000_000_000)
            {
                formatted = amount / 1_000_000_000.0;
                postfix = "mm";
            }
            else if (amount >= 1_000_000)
            {
                formatted = amount / 1_000_000.0;
                postfix = "m";
            }
            else if (amount >= 1_000)
            {
                formatted = amount / 1_000.0;
                postfix = "k";
            }

            return formatted.ToString("0.##", CultureInfo.InvariantCulture) + postfix;
        }

        /// <summary>
        /// Bands step at each power of ten from 1_000 to 1_000_000_000 and are checked from highest
        /// down, so 150_000 falls in the hundred-thousands band; anything under 1_000, negatives
        /// included, gets white.
        /// </summary>
        public static Color32 GetAmountColor(long amount)
        {
            if (amount >= 1_000_000_000)
            {
                return BillionsAmountColor;
            }

            if (amount >= 100_000_000)
            {
                return HundredMillionsAmountColor;
            }

            if (amount >= 10_000_000)
            {
                return TenMillionsAmountColor;
            }

            if (amount >= 1_000_000)
            {
                return MillionsAmountColor;
            }

            if (amount >= 100_000)
            {
                return HundredThousandsAmountColor;
            }

            if (amount >= 10_000)
            {
                return TenThousandsAmountColor;
            }

            if (amount >= 1_000)
            {
                return ThousandsAmountColor;
            }

            return BaseAmountColor;
        }

        /// <summary>
        /// Without formatting the label shows the plain digits, but it is still colored by
        /// magnitude.
        /// </summary>
        public static void SetText(TMP_Text label, long amount, bool isNeedFormat = true)
        {
            if (label == null)
            {
                return;
            }

            label.text = isNeedFormat ? FormatAdena(amount) : amount.ToString();
            label.color = GetAmountColor(amount);
        }
    }
}
