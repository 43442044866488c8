/*
 * Contract for a clickable hint that is bound to an item id.
 */
using PurrNet;

namespace Game.Core.Interface
{
    public interface IHint
    {
        int ItemId { get; }

        void HintClick();
    }
}
