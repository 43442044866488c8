/*
 * Supplies a try-get for the current trade mode and title, plus an event raised when that
 * presentation changes.
 */
using System;
using Server.Trade;

namespace Game.Misc.NameView
{
    public interface ITradeOverheadSource
    {
        event Action TradePresentationChanged;
        bool TryGetTradePresentation(out PlayerTradeMode mode, out string title);
    }
}
