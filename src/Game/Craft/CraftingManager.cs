/*
 * Crafting runs under server authority: the client only asks, and the server decides the outcome
 * and owns the inventory change. TryCraftAsync stores a completion source under a fresh request
 * id, calls RequestCraftServerRpc, and waits up to ten seconds. The server rolls success, applies
 * the craft through ServerBagSnapshotService and returns the bag snapshot by target RPC. That RPC
 * is static, so it reaches the live manager through the static Current, which HandleCraftResponse
 * then uses to reconcile the local inventory and complete the matching request. Current is set on
 * injection and in Initialize, and Dispose clears it only while it still points at this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Server;
using Server.Diagnostics;
using Game.Slot.Enum;
using NorroVel.Localizations;
using Menu;
using PurrNet;
using SaveData.DataStorage;
using UI.Message;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace Game.Craft
{
    public class CraftingManager : IInitializable, IDisposable
    {
        /// <summary>
        /// Static so the static RPC handlers can reach the active instance; a null value makes
        /// responses get dropped.
        /// </summary>
        private static CraftingManager Current { get; set; }
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Entries live from registration until a response, a timeout or Dispose removes them; a
        /// response whose id is missing is ignored.
        /// </summary>
        private readonly Dictionary<int, UniTaskCompletionSource<CraftResult>> _pendingRequests = new();
        /// <summary>
        /// Pre-incremented in RegisterRequest, so the first id sent is 1.
        /// </summary>
        private int _nextRequestId;

        [Inject]
        public BagProgress BagProgress { get; set; }

        [Inject]
        public ItemData ItemsData { get; set; }

        [Inject]
        private NetworkManager NetworkManager { get; set; }

        [Inject]
        private void BindCurrentInstance()
        {
            Current = this;
        }

        public void Initialize()
        {
            Current = this;
        }

        public void Dispose()
        {
            // TrySetResult does not throw for sources that have already completed, and every
            // caller still waiting receives Rejected.
            foreach (var request in _pendingRequests.Values)
                request.TrySetResult(CraftResult.Rejected);
            _pendingRequests.Clear();
            if (ReferenceEquals(Current, this))
                Current = null;
        }

        public List<Item> GetCraftableItems()
        {
            // Keeps only non-null items flagged craftable whose requirements the current bag fully
            // covers.
            return ItemsData.AllItems().Where(item => item != null && item.canBeCrafted && HasRequiredItems(item)).ToList();
        }

        public async UniTask<CraftResult> TryCraftAsync(int targetItemId)
        {
            // Invalid ids, or a manager that is not running as a client, are rejected at once
            // without contacting the server.
            if (targetItemId <= 0 || NetworkManager == null || !NetworkManager.isClient)
                return CraftResult.Rejected;

            var requestId = RegisterRequest();
            // The entry exists before the RPC goes out, so a fast response can always find it.
            var completion = _pendingRequests[requestId];
            Rpc.RequestCraftServerRpc(requestId, targetItemId);
            // On timeout the entry is removed, so a response arriving later fails the lookup in
            // HandleCraftResponse and is ignored.
            var (timedOut, result) =
                await completion.Task.TimeoutWithoutException(RequestTimeout);
            if (timedOut)
            {
                _pendingRequests.Remove(requestId);
                return CraftResult.Rejected;
            }

            return result;
        }

        private int RegisterRequest()
        {
            var requestId = ++_nextRequestId;
            _pendingRequests[requestId] = new UniTaskCompletionSource<CraftResult>();
            return requestId;
        }

        /// <summary>
        /// Accepted means the server applied the craft; Success is true only when it was applied
        /// and the roll also succeeded. Rejected is (false, false).
        /// </summary>
        public struct CraftResult
        {
            public static readonly CraftResult Rejected = new(false, false);

            public CraftResult(bool accepted, bool success)
            {
                Accepted = accepted;
                Success = success;
            }

            public bool Accepted { get; }
            public bool Success { get; }
        }

        private void HandleCraftResponse(int requestId, int targetItemId, bool accepted, bool success, string snapshotPayload)
        {
            // Ids that were never registered, or that already timed out or were answered, are
            // dropped.
            if (!_pendingRequests.TryGetValue(requestId, out var completion))
                return;

            _pendingRequests.Remove(requestId);
            if (accepted)
            {
                var targetItem = ItemsData.Get_Item(targetItemId);
                // The snapshot is applied only for an accepted, known, craftable item with a
                // non-blank payload; the awaiting caller is completed in every case.
                if (targetItem != null && targetItem.canBeCrafted && !string.IsNullOrWhiteSpace(snapshotPayload))
                    ApplyConfirmedCraft(targetItem, success, snapshotPayload);
            }

            completion.TrySetResult(new CraftResult(accepted, success));
        }

        private bool HasRequiredItems(Item item)
        {
            // Amounts are summed across all bag stacks with the same id, e.g. stacks of 3 and 4
            // satisfy a requirement of 6. An empty requirement list passes.
            foreach (var req in item.requiredItems)
            {
                var totalOwned = BagProgress.bagItem
                    .Where(b => b.item_id == req.itemID)
                    .Sum(b => b.item_amount);

                if (totalOwned < req.amount)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The first non-null requirement whose item has a recipe type other than None decides the
        /// recipe. When no such requirement exists, or the item or its list is null, the result is
        /// None.
        /// </summary>
        private static RecipeType ResolveRecipeType(Item targetItem)
        {
            if (targetItem?.requiredItems == null)
                return RecipeType.None;

            for (var i = 0; i < targetItem.requiredItems.Count; i++)
            {
                var requirement = targetItem.requiredItems[i];
                if (requirement == null)
                    continue;

                var requiredItem = ItemData.instance != null ? ItemData.instance.Get_Item(requirement.itemID) : null;
                if (requiredItem != null && requiredItem.recipeType != RecipeType.None)
                    return requiredItem.recipeType;
            }

            return RecipeType.None;
        }

        private static void RemoveRequiredItems(Item item)
        {
            foreach (var req in item.requiredItems)
            {
                var requiredItem = ItemData.instance != null ? ItemData.instance.Get_Item(req.itemID) : null;
                GameManager.I.DropService.Delete_Item(req.itemID, req.amount, false);
                GLog.I?.AddMessages(GLogMessageType.Craft, LocalizationManager.TranslateKey(LockitKey.log_mess_craft_resource_spent, false),
                    new List<object>{req.amount, requiredItem != null ? requiredItem.item_Name : req.itemID}, Color.yellow);
            }
        }

        private void ApplyConfirmedCraft(Item targetItem, bool success, string snapshotPayload)
        {
            // Single authority (server) decided success + mutation. Client only reconciles.
            GameManager.I?.ApplyInventorySnapshot(snapshotPayload, false, true, false);

            // Spent resources are logged for each requirement after reconciling, whatever the roll
            // produced.
            foreach (var req in targetItem.requiredItems)
            {
                var requiredItem = ItemData.instance != null ? ItemData.instance.Get_Item(req.itemID) : null;
                GLog.I?.AddMessages(GLogMessageType.Craft, LocalizationManager.TranslateKey(LockitKey.log_mess_craft_resource_spent, false),
                    new List<object>{req.amount, requiredItem != null ? requiredItem.item_Name : req.itemID}, Color.yellow);
            }
        }

        private void AddItemToBag(int itemID, int amount)
        {
            var targetItem = ItemsData.Get_Item(itemID);
            GameManager.I.PickupService.Pickup_Item(targetItem, amount);
        }

        internal abstract class Rpc
        {
            /// <summary>
            /// requireOwnership false lets any client call this; info.sender identifies the caller
            /// for every bag operation and for the reply.
            /// </summary>
            [ServerRpc(requireOwnership: false)]
            public static void RequestCraftServerRpc(int requestId, int targetItemId, RPCInfo info = default)
            {
                var targetItem = ItemData.instance != null ? ItemData.instance.Get_Item(targetItemId) : null;
                // Unknown or non-craftable targets are answered as not accepted, with an empty
                // payload and hero id 0 in the log.
                if (targetItem == null || !targetItem.canBeCrafted)
                {
                    ServerAuthorityLog.Reject(info.sender, 0, "craft", $"unknown_recipe itemId={targetItemId}");
                    ReturnCraftResultTargetRpc(info.sender, requestId, targetItemId, false, false, string.Empty);
                    return;
                }

                var recipeType = ResolveRecipeType(targetItem);
                // Random.value lies in [0, 1], so a chance of 0.7 succeeds on a roll of 0.65 and
                // fails on 0.71.
                var success = UnityEngine.Random.value <= CraftingRecipeHelper.GetSuccessChance(recipeType);
                // Without a snapshot service the craft counts as not applied and is reported as a
                // validation failure.
                var applied = ServerBagSnapshotService.Current != null
                              && ServerBagSnapshotService.Current.TryApplyCraft(info.sender, targetItem, success);

                // The hero id is used only in log lines and falls back to 0.
                var heroId = ServerBagSnapshotService.Current != null
                             && ServerBagSnapshotService.Current.TryGetHeroId(info.sender, out var resolvedCraftHeroId)
                    ? resolvedCraftHeroId
                    : 0;
                if (applied)
                {
                    ServerAuthorityLog.Info(info.sender, heroId, "craft", $"accepted=true itemId={targetItemId} success={success}");
                    ServerBagSnapshotService.Current?.TrySaveSnapshot(info.sender, null);
                }
                else
                {
                    ServerAuthorityLog.Reject(info.sender, heroId, "craft", $"validation_failed itemId={targetItemId}");
                }

                // A payload is sent only when the craft was applied; otherwise the client receives
                // an empty string and skips reconciliation.
                var payload = applied && ServerBagSnapshotService.Current != null
                              && ServerBagSnapshotService.Current.TryGetSnapshotPayload(info.sender, out var craftSnapshotPayload)
                    ? craftSnapshotPayload
                    : string.Empty;
                // Success is masked by applied, so a winning roll whose craft was not applied
                // reaches the client as a failure.
                ReturnCraftResultTargetRpc(info.sender, requestId, targetItemId, applied, applied && success, payload);
            }

            [TargetRpc]
            private static void ReturnCraftResultTargetRpc(PlayerID target, int requestId, int targetItemId, bool accepted, bool success,
                string snapshotPayload)
            {
                // With no live manager the response is dropped, and the caller's request ends by
                // timeout.
                Current?.HandleCraftResponse(requestId, targetItemId, accepted, success, snapshotPayload);
            }
        }
    }
}
