/*
 * Holds the game's item definitions in category lists on a persistent singleton and answers
 * lookups by item ID over one combined, cached list. On Awake, and in the editor on OnValidate,
 * every non-null item is refreshed; the editor path also cleans descriptions. OnValidate clears
 * the cache so it is rebuilt on the next read. RequiredItem pairs an item ID with an amount for
 * network equality checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorroVel.Tools;
using PurrNet;
using PurrNet.Packing;
using UnityEngine;

namespace Menu
{
    public class ItemData : MonoBehaviour, IAutoInjectable
    {
        /// <summary>
        /// Assigned in Awake, so it is only set once this object has awoken; a later instance
        /// overwrites it.
        /// </summary>
        public static ItemData instance;

        // crafting
        public List<Item> item_equipment_set = new List<Item>();
        public List<Item> item_etc_set = new List<Item>();
        public List<Item> item_recipe_set = new List<Item>();

        // gold
        public Item[] item_gold = new Item[1];

        // item
        public List<Item> item_usable_set = new List<Item>();

        // size
        [HideInInspector]
        public int sizeEquip;
        [HideInInspector]
        public int sizeEtc;
        [HideInInspector]
        public int sizeUsable;
        [HideInInspector]
        public int sizeRecipe;

        [HideInInspector]
        public List<bool> showEquipSize = new List<bool>();
        [HideInInspector]
        public List<bool> showEtcSize = new List<bool>();
        [HideInInspector]
        public List<bool> showUsableSize = new List<bool>();
        [HideInInspector]
        public List<bool> showRecipeSize = new List<bool>();

        /// <summary>
        /// Combined cache of all category lists; null or empty means it must be rebuilt.
        /// </summary>
        private List<Item> _allList;
        public List<Item> AllItems()
        {
            // An empty cache is treated like a missing one, so if every list is empty the
            // concatenation is redone on each call and an empty list is returned.
            if (_allList is not {Count: > 0})
            {
                _allList = item_equipment_set.Concat(item_usable_set)
                    .Concat(item_etc_set).Concat(item_gold)
                    .Concat(item_recipe_set)
                    .ToList();
            }

            return _allList;
        }

        /// <summary>
        /// Builds a new list on each call; the etc items come first, then the recipe items.
        /// </summary>
        public List<Item> CraftableResources()
        {
            return item_etc_set.Concat(item_recipe_set).ToList();
        }

        private void Awake()
        {
            instance = this;
            // Keeps the item registry alive across scene loads.
            DontDestroyOnLoad(gameObject);
            RefreshAllItemParameters(false);
            _allList = item_equipment_set.Concat(item_usable_set).Concat(item_etc_set).Concat(item_recipe_set).Concat(item_gold).ToList();
        }

        void OnValidate()
        {
            // Dropping the cache lets inspector edits show up in the next AllItems or Get_Item
            // call.
            _allList = null;
            RefreshAllItemParameters(true);
        }

        /// <summary>
        /// Searches linearly and returns null when no item has the ID. With duplicate IDs, the
        /// first match in the cache's order wins, so an equipment item with ID 5 hides a recipe
        /// with ID 5.
        /// </summary>
        public Item Get_Item(int itemID)
        {
            if (_allList is {Count: > 0})
            {
                return _allList.FirstOrDefault(item => item != null && item.item_ID == itemID);
            }

            _allList = item_equipment_set.Concat(item_usable_set).Concat(item_etc_set).Concat(item_recipe_set).Concat(item_gold).ToList();
            return _allList.FirstOrDefault(item => item != null && item.item_ID == itemID);
        }

        private void RefreshAllItemParameters(bool cleanDescription)
        {
            RefreshItemParameters(item_equipment_set, cleanDescription);
            RefreshItemParameters(item_usable_set, cleanDescription);
            RefreshItemParameters(item_etc_set, cleanDescription);
            RefreshItemParameters(item_recipe_set, cleanDescription);
            // The item lists are null-checked inside the list overload, but the gold array is
            // checked here.
            if (item_gold == null) return;
            for (int i = 0; i < item_gold.Length; i++)
            {
                RefreshItemParameters(item_gold[i], cleanDescription);
            }
        }

        private static void RefreshItemParameters(List<Item> items, bool cleanDescription)
        {
            if (items == null) return;
            for (int i = 0; i < items.Count; i++)
            {
                RefreshItemParameters(items[i], cleanDescription);
            }
        }

        /// <summary>
        /// true cleans the description as well as refreshing; false only refreshes.
        /// </summary>
        private static void RefreshItemParameters(Item item, bool cleanDescription)
        {
            if (item == null) return;

            if (cleanDescription)
            {
                item.RefreshParametersAndCleanDescription();
                return;
            }

            item.RefreshParameters();
        }
    }

    [Serializable]
    public class RequiredItem : IPurrEquatable<RequiredItem>
    {
        public int itemID;
        public int amount;

        public bool PurrEquals(RequiredItem other)
        {
            // Two entries are equal only when both the ID and the amount match, so 3 of item 7
            // differs from 2 of item 7.
            if (other.itemID == itemID && other.amount == amount) return true;
            
            return false;
        }
    }
}
