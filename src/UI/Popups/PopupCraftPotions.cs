/*
 * Declares a potion craft popup that reuses PopupCraft behaviour unchanged.
 */
using Game.Craft;
using Game.Slot;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Popups
{
    public class PopupCraftPotions : PopupCraft
    {
    }
}
