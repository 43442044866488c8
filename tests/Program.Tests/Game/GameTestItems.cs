using Menu;
using UnityEngine;

namespace Program.Tests.Game
{
    // Builds the item catalogue as a loaded prefab would: fields set first, Awake on activation.
    internal static class GameTestItems
    {
        public static ItemData Catalog(params Item[] items)
        {
            var go = new GameObject("ItemData");
            go.SetActive(false);
            var data = go.AddComponent<ItemData>();
            data.item_equipment_set.AddRange(items);
            data.item_gold = new[] { new Item { item_ID = 4001, gold = true } };
            go.SetActive(true);
            return data;
        }
    }
}
