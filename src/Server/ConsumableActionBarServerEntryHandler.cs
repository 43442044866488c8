/*
 * Handles consumable action bar entries on the server. A slot may be assigned when it names a
 * positive entry id. Using it finds a matching bag item and passes its id and bottle type to the
 * skill effect network for authoritative processing, with short string codes as failure reasons.
 */
using System.Collections.Generic;
using Game.Bag;
using SaveData;
using DataStorage = SaveData.DataStorage;

namespace Server
{
    internal sealed class ConsumableActionBarServerEntryHandler : IActionBarServerEntryHandler
    {
        public DataStorage.ActionBarEntryType EntryType => DataStorage.ActionBarEntryType.Consumable;

        public bool CanAssign(DataStorage.ActionBarSlot slot)
        {
            return slot != null && slot.entryId > 0;
        }

        public bool TryUse(ActionBarServerUseContext context, out string reason)
        {
            List<Bag> inventory = context.State?.Bag?.bagItem;
            if (inventory == null || context.Slot == null || context.SkillEffectNetwork == null)
            {
                reason = "dependencies_missing";
                return false;
            }

            // The first stack with the slot's id, a positive amount and a non-zero bottle type
            // decides, and the network's result and reason are returned unchanged; stacks that
            // fail a test are skipped.
            for (int i = 0; i < inventory.Count; i++)
            {
                Bag item = inventory[i];
                if (item == null || item.item_id != context.Slot.entryId || item.item_amount <= 0L)
                    continue;

                int typeBottle = (int)item.typeBottle;
                if (typeBottle == 0)
                    continue;

                return context.SkillEffectNetwork.TryProcessAuthoritativeActionBarConsumable(
                    context.Player,
                    item.item_id,
                    typeBottle,
                    out reason);
            }

            reason = "consumable_not_in_inventory";
            return false;
        }
    }
}
