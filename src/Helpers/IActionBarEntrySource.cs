/*
 * Identifies a placeable action-bar entry by its kind and numeric id.
 */
using SaveData.DataStorage;

namespace Helpers
{
    public interface IActionBarEntrySource
    {
        ActionBarEntryType EntryType { get; }
        int EntryId { get; }
    }
}
