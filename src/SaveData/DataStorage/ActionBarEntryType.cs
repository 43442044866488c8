/*
 * Byte-sized kind of an action-bar entry, with None as the zero default.
 */
namespace SaveData.DataStorage
{
    public enum ActionBarEntryType : byte
    {
        None,
        Skill,
        Consumable
    }
}
