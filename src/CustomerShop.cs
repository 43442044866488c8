using UnityEngine;

/// <summary>
/// NPC-side rate of a merchant that takes the player's own items: the share of an item's price
/// paid when the player sells to it, or charged as rent by a warehouse keeper; 0.5 is half.
/// </summary>
public class CustomerShop : MonoBehaviour
{
    public float ShopPersent = 0.5f;
}
