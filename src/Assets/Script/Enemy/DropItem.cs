/*
 * Rolls and spawns loot for a defeated enemy, only on the server or when no network is running.
 * Start splits the configured table into gold entries, found by the currency item id, and
 * everything else. UseDropItem then rolls items and then gold, sharing one spawn index so each
 * drop gets its own spot on a golden-angle spiral around the enemy. Every created ItemObj is
 * filled with its item id and amount, spawned, and given a drop visual, and a sound plays per
 * drop. A level penalty scales item chances, while gold only rolls when that penalty is positive.
 */
using System;
using System.Collections.Generic;
using Assets.Script.DataManagers;
using Assets.Script.Game;
using Game.Core.Classes;
using Game.Slot;
using Game.Slot.Enum;
using PurrNet;
using PurrNet.Packing;
using Server;
using Sound;
using UI.Message;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Script.Enemy
{
    public class DropItem : MonoBehaviour
    {
        /// <summary>
        /// One table entry: an item id, a percent chance compared against a roll in [0, 100), and
        /// an amount range; PurrEquals compares all four fields.
        /// </summary>
        [Serializable]
        public class Drop : IPurrEquatable<Drop>
        {
            public int item_id;
            public float percentDrop;
            public int minAmount = 1;
            public int maxAmount = 1;

            /// <summary>
            /// Clamps min to [1, maximumAmount] and max to [min, maximumAmount]; if both end at 1
            /// the clamped default is used, otherwise an int in [min, max] inclusive, hence the +1.
            /// Example: min 2, max 5 gives 2 to 5, and min 0, max 0 both clamp to 1, so the default
            /// is returned.
            /// </summary>
            public int GetAmount(int defaultAmount, int maximumAmount)
            {
                var minimumAmount = Mathf.Clamp(minAmount, 1, maximumAmount);
                var rolledMaximumAmount = Mathf.Clamp(maxAmount, minimumAmount, maximumAmount);
                if (minimumAmount == 1 && rolledMaximumAmount == 1)
                    return Mathf.Clamp(defaultAmount, 1, maximumAmount);

                return Random.Range(minimumAmount, rolledMaximumAmount + 1);
            }

            public bool PurrEquals(Drop other)
            {
                return other.item_id == item_id
                       && other.percentDrop == percentDrop
                       && other.minAmount == minAmount
                       && other.maxAmount == maxAmount;
            }
        }

        /// <summary>
        /// Read only in Start, so entries added later are never split into the two working lists.
        /// </summary>
        public List<Drop> item_Drop_List = new List<Drop>();
        public GameObject item_Obj_Pref;
        public float powerImpulse = 1;

        /// <summary>
        /// Filled once in Start from item_Drop_List; goldItem below holds the currency entries.
        /// </summary>
        private readonly List<Drop> dropItem = new List<Drop>();
        private readonly List<Drop> goldItem = new List<Drop>();
        private const float DropSpawnHeight = 1f;
        private const float DropStartRadius = 0.35f;
        private const float DropRadiusStep = 0.2f;
        /// <summary>
        /// Each drop's angle is offset by up to 8 degrees either way, so drops don't land at
        /// exactly the same angles on every kill.
        /// </summary>
        private const float DROP_DIRECTION_JITTER_DEGREES = 8f;

        private const int MAX_ITEM_AMOUNT_PER_DROP = 999;

        /// <summary>
        /// Golden angle in degrees; stepping by it spreads successive drops around the circle
        /// without lining them up.
        /// </summary>
        private const float GoldenAngle = 137.50777f;

        private void Start()
        {
            foreach (var drop in item_Drop_List)
                if (drop.item_id == global::Game.Bag.BagInventoryHelper.CurrencyItemId)
                    goldItem.Add(drop);
                else
                    dropItem.Add(drop);
        }

        public void UseDropItem(EnemyStatus enemy, PlayerStatus player)
        {
            // Pure clients never spawn, and a missing enemy or player drops nothing.
            if (!CanSpawnOnServer() || enemy == null || player == null) return;

            // Gold continues the index after items: two item drops take 0 and 1, so the first gold
            // pile gets 2.
            var spawnIndex = 0;
            DropEquipItems(enemy, player, ref spawnIndex);
            DropGold(enemy, player, ref spawnIndex);
        }

        private void DropEquipItems(EnemyStatus enemy, PlayerStatus player, ref int spawnIndex)
        {
            // The level penalty that scales gold scales each item's chance here.
            var dropPenalty = GameHelper.GetDropPenalty(ResolvePlayerLevel(player), enemy.LevelEnemy);
            foreach (var drop in dropItem)
            {
                var item = Menu.ItemData.instance?.Get_Item(drop.item_id);
                // Skips ids ItemData does not know; with percentDrop 50 and a penalty of 0.5 the
                // chance is 25 percent.
                if (item == null || !(Random.Range(0f, 100f) < drop.percentDrop * dropPenalty)) continue;
                // Amount defaults to 1 and is capped at MAX_ITEM_AMOUNT_PER_DROP.
                CreateDropItem(spawnIndex++, drop, drop.GetAmount(1, MAX_ITEM_AMOUNT_PER_DROP));
                PlayDropSound(item.equipment_Type, item);
            }
        }

        private void DropGold(EnemyStatus enemy, PlayerStatus player, ref int spawnIndex)
        {
            var playerLevel = ResolvePlayerLevel(player);
            var enemyLevel = enemy.LevelEnemy;
            // No gold when the player's level resolves to 0 or the penalty is not positive; here
            // the penalty only gates, and the roll below uses the raw percentDrop.
            if (playerLevel <= 0) return;
            if (GameHelper.GetDropPenalty(playerLevel, enemyLevel) <= 0) return;
            foreach (var item in goldItem)
            {
                var percentDrop = item.percentDrop;
                if (!(Random.Range(0f, 100f) < percentDrop)) continue;
                var amount = GameHelper.CalculateAdenaAmount(enemyLevel, playerLevel, enemy.monsterGrade);
                if (amount <= 0) continue;
                // The computed amount is passed as both the count and the gold price.
                CreateDropItem(spawnIndex++, item, amount, amount);
                AudioGameManager.Instance.PlayDropSound(SFXDropItem.DropMoney1);
            }
        }

        /// <summary>
        /// Any EquipmentType not listed throws ArgumentOutOfRangeException, and by then the item
        /// has already been created.
        /// </summary>
        private static void PlayDropSound(EquipmentType type, Menu.Item item)
        {
            switch (type)
            {
                case EquipmentType.Null:
                    if (item.bottle_Type != BottleType.Null)
                        AudioGameManager.Instance.PlayDropSound(SFXDropItem.DropBottle);
                    else
                        AudioGameManager.Instance.PlayDropSound(SFXDropItem.DropItem1);
                    break;
                case EquipmentType.Left_Hand:
                case EquipmentType.Right_Hand:
                case EquipmentType.Two_Hand:
                    AudioGameManager.Instance.PlayDropSound(SFXDropItem.DropWeapon1);
                    break;
                case EquipmentType.Head_Gear:
                case EquipmentType.Armor:
                case EquipmentType.Shoes:
                case EquipmentType.Gloves:
                case EquipmentType.Shoulder:
                case EquipmentType.Bracelet:
                case EquipmentType.Belt:
                    AudioGameManager.Instance.PlayDropSound(SFXDropItem.DropArmor1);
                    break;
                case EquipmentType.Necklace:
                case EquipmentType.Ring:
                    AudioGameManager.Instance.PlayDropSound(SFXDropItem.DropAccessories1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private ItemObj CreateDropItem(int i, Drop drop, int count = 1, int goldPrice = 0)
        {
            var direction = GetDropDirection(i);
            // Starts 1 unit above the enemy, and the radius grows with sqrt(index): index 0 sits
            // at 0.35, index 4 at 0.35 + 2 * 0.2 = 0.75.
            var desiredPosition = transform.position + Vector3.up * DropSpawnHeight + direction * (DropStartRadius + Mathf.Sqrt(i) * DropRadiusStep);
            // If no ground is found, the item keeps the raised position.
            if (ItemObj.TryResolveGroundPosition(desiredPosition, out var groundPosition))
                desiredPosition = groundPosition;
            
            var itemObject = Instantiate(item_Obj_Pref, desiredPosition, Quaternion.identity);
            ServerSpawnNaming.Apply(itemObject);
            var itemObj = itemObject.GetComponent<ItemObj>();

            itemObj.SetItemFromData(drop.item_id, count, goldPrice);
            // Passes the enemy's position as the visual origin, not the landing spot.
            itemObj.SetMobDropVisualOrigin(transform.position);
            itemObj.Spawn(item_Obj_Pref);
            itemObj.PlayMobDropVisual();
            return itemObj;
        }

        /// <summary>
        /// Index 1 points at about 137.5 degrees and index 2 at about 275, each give or take the
        /// jitter; y stays 0, so direction is horizontal.
        /// </summary>
        private static Vector3 GetDropDirection(int index)
        {
            var angleDegrees = index * GoldenAngle + Random.Range(-DROP_DIRECTION_JITTER_DEGREES, DROP_DIRECTION_JITTER_DEGREES);
            var angleRadians = angleDegrees * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(angleRadians), 0f, Mathf.Sin(angleRadians));
        }

        /// <summary>
        /// True with no NetworkManager (offline) or when running as server, false for a pure
        /// client.
        /// </summary>
        private static bool CanSpawnOnServer()
        {
            if (NetworkManager.main != null && !NetworkManager.main.isServer) return false;

            return NetworkManager.main == null || NetworkManager.main.isServer;
        }

        /// <summary>
        /// Prefers the progress level, falls back to status lv, and returns 0 when neither is
        /// positive.
        /// </summary>
        private static int ResolvePlayerLevel(PlayerStatus player)
        {
            if (player == null) return 0;

            if (player.PlayerStatusProgress != null && player.PlayerStatusProgress.playerLevel > 0)
                return player.PlayerStatusProgress.playerLevel;

            if (player.status != null && player.status.lv > 0) return player.status.lv;

            return 0;
        }
    }
}
