/*
 * Contract for one action-bar entry kind, picked by EntryType, that checks placement, validates
 * slots, builds a view, handles use and records use in progress.
 */
using SaveData.DataStorage;
using UnityEngine;

namespace Helpers
{
    public interface IActionBarEntryHandler
    {
        ActionBarEntryType EntryType { get; }

        bool CanPlace(IActionBarEntrySource source);
        bool IsValid(ActionBarSlot slot);
        bool TryCreateView(ActionBarSlot slot, GameObject prefab, Transform parent, System.Action onUsed, out GameObject view);
        bool TryUse(ActionBarSlot slot, GameObject view);
        bool RecordUse(ActionBarSlot slot, ActionBarProgress progress);
    }
}
