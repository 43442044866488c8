/*
 * Server handler per action-bar entry kind that checks slot assignment and tries a use, giving a
 * reason.
 */
using SaveData.DataStorage;

namespace Server
{
    internal interface IActionBarServerEntryHandler
    {
        ActionBarEntryType EntryType { get; }

        bool CanAssign(ActionBarSlot slot);
        bool TryUse(ActionBarServerUseContext context, out string reason);
    }
}
