/*
 * Checks money and item counts against state held by GameManager. Both money checks compare the
 * player's money with a price; only ValidateMoney also logs a localized system message. The count
 * validators sum the amounts of matching stacks in the bag, a sale dictionary or the warehouse.
 * They clamp that long sum to int and return the smaller of the requested count and the amount
 * held.
 */
using UnityEngine;
using System.Collections.Generic;
using PurrNet;
using Game.Bag;
using Game.Core.Interface;
using Game.Skill;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using DG.Tweening;
using UI.Popups;
using Cysharp.Threading.Tasks;
using Game.Quest;
using Game.Chat;
using UI.Utils;
using Newtonsoft.Json.Linq;
using NorroVel.Localizations;
using Google.Protobuf;
using Game.Slot;

namespace Game.Core
{
public class TransactionManager : VContainer.Unity.IInitializable
{
	public void Initialize()
	{ }

	//돈 검증
	public bool ValidateMoney(int price)
    {
        if (GameManager.I.Money < price)
        {
            // The message argument is the shortfall, so 30 money against a price of 100 reports
            // 70.
            UI.Message.GLog.I.AddMessages(UI.Message.GLogMessageType.System,
                NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.not_enough_money_desct),
                new List<object>
                {
                    price - GameManager.I.Money
                },
                Color.green);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The total is unit price times count, so 3 items at 50 need 150; failure logs nothing.
    /// </summary>
    public bool PurchaseValidator<T>(int count, T item) where T : IPurchasable
    {

        //돈이 적을경우
        if(GameManager.I.Money < item.Price * count)
        {
            return false;
        }

        return true;
    }

    //가방 갯수 검증
    public int BagValidatorCount<T>(int count, T item) where T : IPurchasable
    {
        // Stacks of 5 and 7 sum to 12, so a request for 20 returns 12; with no matching stack it
        // returns 0.
        var bagStackCount = GameManager.I.BagItems
            .Where(b => b.item_id == item.ItemId)
            .ToList()
            .Sum(sItem =>
            {
                return sItem.item_amount;
            });

        count = Mathf.Min(count, BagInventoryHelper.ClampToInt(bagStackCount));

        return count;
    }

    public int BagValidatorCount<T>(Dictionary<int, SaleItem> saleDic, int count, T item) where T : IPurchasable
    {
        long bagStackCount = 0;

        // Only the dictionary's values are matched by item id; the keys are ignored.
        bagStackCount = saleDic
            .Where(b => b.Value.ItemId == item.ItemId)
            .ToList()
            .Sum(sItem =>
            {
                return sItem.Value.ItemAmount;
            });

        count = Mathf.Min(count, BagInventoryHelper.ClampToInt(bagStackCount));

        return count;
    }

    //창고 갯수 검증
    public int WarehouseValidatorCount<T>(int count, T item) where T : IPurchasable
    {

        //창고에 들어있는 개수
        var warehouseStackCount = 0L;

        // Same summing as the bag version, over warehouse stacks.
        warehouseStackCount = GameManager.I.WarehouseItems
            .Where(b => b.item_id == item.ItemId)
            .ToList()
            .Sum(sItem =>
            {
                return sItem.item_amount;
            });

        count = Mathf.Min(count, BagInventoryHelper.ClampToInt(warehouseStackCount));

        return count;
    }
}
}
