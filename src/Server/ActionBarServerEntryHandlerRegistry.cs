/*
 * Packs the player, their server state, the used slot and the skill effect network into one
 * read-only value, and finds the server handler for an action bar entry type by using the type's
 * byte value as an array index.
 */
using SaveData;
using DataStorage = SaveData.DataStorage;

namespace Server
{
    internal readonly struct ActionBarServerUseContext
    {
        public ActionBarServerUseContext(global::PurrNet.PlayerID player,
                                         ServerPlayerState state,
                                         DataStorage.ActionBarSlot slot,
                                         HeroSkillEffectNetwork skillEffectNetwork)
        {
            Player = player;
            State = state;
            Slot = slot;
            SkillEffectNetwork = skillEffectNetwork;
        }

        public global::PurrNet.PlayerID Player { get; }
        public ServerPlayerState State { get; }
        public DataStorage.ActionBarSlot Slot { get; }
        public HeroSkillEffectNetwork SkillEffectNetwork { get; }
    }

    internal static class ActionBarServerEntryHandlerRegistry
    {
        private static readonly IActionBarServerEntryHandler[] HANDLERS =
        {
            null,
            null,
            new ConsumableActionBarServerEntryHandler(),
        };

        public static bool TryGet(DataStorage.ActionBarEntryType entryType, out IActionBarServerEntryHandler handler)
        {
            // The byte cast keeps the index non-negative: value 2 yields the consumable handler,
            // while 0, 1 and anything above 2 give null and false.
            int index = (byte)entryType;
            handler = index >= 0 && index < HANDLERS.Length ? HANDLERS[index] : null;
            return handler != null;
        }
    }
}
