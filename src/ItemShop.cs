/*
 * Serializable shop window record: a name, an item ID list and an open flag.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ItemShop
{
    public string nameItemShopWindow;
    public List<int> itemID = new List<int>();
    public bool openItemShop = false;
}
