/*
 * A scene component holding a craft name, an item data reference and a list of item ids.
 */
using System.Collections.Generic;
using Menu;
using UnityEngine;

namespace Game.Craft
{
    public class CraftItemList : MonoBehaviour
    {
        public ItemData itemData;

        public string CraftName;
        public List<int> itemID = new List<int>();
    }
}
