using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NPC-side list of the item ids a shop NPC sells, under the shop's window title.
/// </summary>
public class ShopItemlist : MonoBehaviour
{
    public string ShopName;
    public List<int> itemID = new List<int>();
}
