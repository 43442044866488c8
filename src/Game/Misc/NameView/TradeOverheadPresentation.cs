/*
 * Builds the two-line overhead label and its colour for a remote trade vendor, or reports that
 * nothing should be shown. Sell mode uses a purple colour and Buy mode a gold one.
 */
using Server;
using Server.Trade;
using NorroVel.Localizations;
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Pure presentation policy for remote trade vendors.
    /// </summary>
    public static class TradeOverheadPresentation
    {
        /// <summary>
        /// RGBA bytes, both fully opaque.
        /// </summary>
        public static readonly Color32 SELL_COLOR = new Color32(197, 108, 255, 255);
        public static readonly Color32 BUY_COLOR = new Color32(255, 213, 74, 255);

        /// <summary>
        /// Localized Sell/Buy mode on the first line, formatted trade title on the second.
        /// </summary>
        public static bool TryResolve(PlayerTradeMode mode, string title, out string text, out Color32 color)
        {
            var safeTitle = ChatOverheadTextFormatter.Format(title);
            // A title that formats to empty yields false with empty text and default colour before
            // the mode is even checked.
            if (string.IsNullOrEmpty(safeTitle))
            {
                text = string.Empty;
                color = default;
                return false;
            }

            LockitKey modeKey;
            switch (mode)
            {
                case PlayerTradeMode.Sell:
                    modeKey = LockitKey.private_store_sell;
                    color = SELL_COLOR;
                    break;
                case PlayerTradeMode.Buy:
                    modeKey = LockitKey.private_store_buy;
                    color = BUY_COLOR;
                    break;
                // Any mode other than Sell or Buy shows nothing.
                default:
                    color = default;
                    text = string.Empty;
                    return false;
            }

            // The translated mode is escaped so any tag-like text in the translation renders
            // literally; the title was already made safe by Format above.
            var safeMode = ChatOverheadTextFormatter.EscapeRichText(modeKey.Translate());
            text = $"{safeMode}\n{safeTitle}";
            return true;
        }
    }
}
