/*
 * Turns action-bar slots into usable entries through one handler per entry type. A registry maps
 * each entry type to its handler, and callers look a handler up to check whether a source may be
 * placed, whether a saved slot is still valid, to build the slot's view from a prefab, to use it
 * and to record the use. The skill handler reads the player's skill system and level, builds a
 * skill bar item whose callback raises the caller's onUsed, and stamps cooldown times into saved
 * progress. The consumable handler runs local checks and sends one request at a time through the
 * hero identity. It casts the bottle's support skill only when an approved result for that request
 * comes back, and pending requests expire after a fixed timeout.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Skill;
using Game.Skill.Enum;
using Game.Slot.Enum;
using Menu;
using Player.Controller.PlayerSkill;
using PurrNet;
using SaveData.DataStorage;
using Server;
using UI.Item;
using UI.Message;
using UI.UIControll;
using UnityEngine;
using NorroVel.Localizations;

namespace Helpers
{
    /// <summary>
    /// Inspector-edited pair that links an entry type to the prefab used to build views of that
    /// type.
    /// </summary>
    [Serializable]
    public sealed class ActionBarViewBinding
    {
        [SerializeField] private ActionBarEntryType entryType;
        [SerializeField] private GameObject prefab;

        public ActionBarEntryType EntryType => entryType;
        public GameObject Prefab => prefab;
    }

    public sealed class ActionBarEntryHandlerRegistry
    {
        /// <summary>
        /// Holds at most one handler per entry type, because Register uses Add.
        /// </summary>
        private readonly Dictionary<ActionBarEntryType, IActionBarEntryHandler> _handlers = new();

        public ActionBarEntryHandlerRegistry(IEnumerable<IActionBarEntryHandler> handlers)
        {
            foreach (var handler in handlers)
            {
                Register(handler);
            }
        }

        /// <summary>
        /// Rejects a null handler or one typed None. A second handler for an already registered
        /// type makes Dictionary.Add throw, and the constructor lets that exception escape too.
        /// </summary>
        public void Register(IActionBarEntryHandler handler)
        {
            if (handler == null || handler.EntryType == ActionBarEntryType.None)
            {
                throw new ArgumentException(
                    "Action Bar handler must have a concrete entry type.", nameof(handler));
            }

            _handlers.Add(handler.EntryType, handler);
        }

        /// <summary>
        /// Returns false with a null handler for unregistered types, including None, which can
        /// never be registered.
        /// </summary>
        public bool TryGet(ActionBarEntryType entryType, out IActionBarEntryHandler handler)
        {
            return _handlers.TryGetValue(entryType, out handler);
        }
    }

    public sealed class SkillActionBarEntryHandler : IActionBarEntryHandler
    {
        public ActionBarEntryType EntryType => ActionBarEntryType.Skill;

        /// <summary>
        /// Only skill items that carry a skill and are not passive can go on the bar.
        /// </summary>
        public bool CanPlace(IActionBarEntrySource source)
        {
            return source is SkillItem skillItem &&
                   skillItem.Skill != null &&
                   skillItem.Type != SkillType.Passive;
        }

        /// <summary>
        /// A slot is valid only when the game manager, the skill and the player status all exist
        /// and the player's level has reached the skill's unlock level. Command skills then depend
        /// only on isNeedShow. Other skills must need learning, must not be passive or a support
        /// skill hidden on popup, and must already be learned. Every other case is invalid.
        /// </summary>
        public bool IsValid(ActionBarSlot slot)
        {
            var skillSystem = GameManager.I?.PlayerSkill;
            var playerStatus = GameManager.I?.PlayerStatus;
            var skill = skillSystem?.FindSkill(slot.entryId);
            if (skill == null || playerStatus == null || playerStatus.status.lv < skill.unlockLevel)
            {
                return false;
            }

            if (skill is CommandSkill)
            {
                return skill.isNeedShow;
            }

            // A skill that fails this test, such as one with isNeedLearn false, falls through to
            // the final false.
            if (skill.isNeedLearn && !(skill is PassiveSkill) &&
                !(skill is ActiveSkillSupport { isNeedHideOnPopup: true }))
            {
                return skillSystem.IsSkillLearned(skill.skillID);
            }

            return false;
        }

        /// <summary>
        /// Repeats the validity check so a stale slot never produces a view, and requires the
        /// prefab to carry a SkillControlBarItem. The initializer's argument is ignored, and each
        /// use of the item raises the caller's onUsed.
        /// </summary>
        public bool TryCreateView(ActionBarSlot slot, GameObject prefab, Transform parent,
            Action onUsed, out GameObject view)
        {
            view = null;
            var skill = GameManager.I?.PlayerSkill?.FindSkill(slot.entryId);
            if (!IsValid(slot) || skill == null || prefab == null ||
                !prefab.TryGetComponent(out SkillControlBarItem template))
            {
                return false;
            }

            var item = UnityProxy.Instantiate(template, parent, false);
            item.Initialize(skill, _ => onUsed?.Invoke(), false, true);
            view = item.gameObject;
            return true;
        }

        /// <summary>
        /// Expects the view built by TryCreateView and fails if it lacks the bar item component or
        /// the item has no skill.
        /// </summary>
        public bool TryUse(ActionBarSlot slot, GameObject view)
        {
            if (view == null || !view.TryGetComponent(out SkillControlBarItem item) ||
                item.Skill == null)
            {
                return false;
            }

            item.OnUseSkill();
            return true;
        }

        /// <summary>
        /// Finds the progress entry for this skill, or else the first free entry, whose skillId is
        /// 0. With entries [0, 7, 12] and slot 12, the first entry is taken as a candidate and then
        /// replaced when 12 matches, so an exact match beats an earlier free entry. With slot 5 the
        /// first entry is used. If there is neither a match nor a free entry, nothing is recorded.
        /// </summary>
        public bool RecordUse(ActionBarSlot slot, ActionBarProgress progress)
        {
            if (slot == null || progress?.skillDelay == null)
            {
                return false;
            }

            SkillDelay target = null;
            for (var i = 0; i < progress.skillDelay.Count; i++)
            {
                var delay = progress.skillDelay[i];
                if (delay == null)
                {
                    continue;
                }

                if (delay.skillId == slot.entryId)
                {
                    target = delay;
                    break;
                }

                // The target null test keeps the first free entry rather than a later one.
                if (delay.skillId == 0 && target == null)
                {
                    target = delay;
                }
            }

            if (target == null)
            {
                return false;
            }

            // Claims the entry for this skill, stamps Unix milliseconds as the use time and clears
            // any earlier cooldown confirmation.
            target.skillId = slot.entryId;
            target.time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            target.ClearCooldownConfirmation();
            return true;
        }
    }

    public sealed class ConsumableActionBarEntryHandler : IActionBarEntryHandler, IDisposable
    {
        /// <summary>
        /// Pending requests older than this many seconds of unscaled time are dropped as timed out.
        /// </summary>
        private const float PENDING_TIMEOUT_SECONDS = 5f;
        /// <summary>
        /// Capacity of the stack buffer that collects expired request ids.
        /// </summary>
        private const int MAX_PENDING_REQUESTS = 8;

        /// <summary>
        /// Keyed by request id. TryUse adds an entry only when the map is empty, so it holds at
        /// most one request.
        /// </summary>
        private readonly Dictionary<uint, PendingConsumableRequest> _pendingRequests = new();
        /// <summary>
        /// The hero identity whose ActionBarUseResult event is hooked. It is swapped when a
        /// different identity arrives.
        /// </summary>
        private HeroIdentity _subscribedHeroIdentity;
        private uint _nextRequestId;
        /// <summary>
        /// Unscaled time before which a new request is refused.
        /// </summary>
        private float _nextRequestAllowedAt;

        public ActionBarEntryType EntryType => ActionBarEntryType.Consumable;
        /// <summary>
        /// Only bag items with a positive amount and a bottle type can be placed.
        /// </summary>
        public bool CanPlace(IActionBarEntrySource source)
        {
            return source is BagItem { item: { item_amount: > 0 } item } &&
                   item.typeBottle != BottleType.Null;
        }

        /// <summary>
        /// A slot stays valid while the bag still holds a matching stack.
        /// </summary>
        public bool IsValid(ActionBarSlot slot)
        {
            return FindConsumable(slot.entryId) != null;
        }

        public bool TryCreateView(ActionBarSlot slot, GameObject prefab, Transform parent,
            Action onUsed, out GameObject view)
        {
            view = null;
            var item = FindConsumable(slot.entryId);
            if (item == null || prefab == null || !prefab.TryGetComponent(out BottleItem template))
            {
                return false;
            }

            var bottle = UnityProxy.Instantiate(template, parent, false);
            bottle.Initialize(item);
            view = bottle.gameObject;
            return true;
        }

        /// <summary>
        /// Checks run in a fixed order. Item, skill system and hero identity come first. Cleanse
        /// bottles then stop silently while their cooldown end, Item2, lies in the future, and they
        /// skip the support-skill and buff-rule checks. A true result means only that a request was
        /// dispatched, not that the item was used.
        /// </summary>
        public bool TryUse(ActionBarSlot slot, GameObject view)
        {
            var item = FindConsumable(slot.entryId);
            var heroIdentity = GameManager.I?.PlayerStatus?.HeroIdentity;
            if (item == null)
            {
                return LogClientRejection(slot, "item_not_found");
            }
            if (GameManager.I?.PlayerSkill == null)
            {
                return LogClientRejection(slot, "player_skill_unavailable");
            }
            if (heroIdentity == null)
            {
                return LogClientRejection(slot, "hero_identity_unavailable");
            }

            // The bottle type's enum value doubles as the id of its support skill.
            var skillId = (int)item.typeBottle;
            var isCleanse = item.typeBottle.GetCleansedEffectId() != null;
            // Subscribes before dispatching, so the result event for this request reaches
            // OnActionBarUseResult.
            Subscribe(heroIdentity);

            if (isCleanse &&
                Time.unscaledTimeAsDouble < GameManager.I.GetCleanseCooldown(item.typeBottle).Item2)
            {
                return false;
            }

            if (!isCleanse && !(GameManager.I.PlayerSkill.FindSkill(skillId) is ActiveSkillSupport))
            {
                return LogClientRejection(slot, "support_skill_not_found");
            }

            var controller = GameManager.I.HeroController;
            if (controller == null)
            {
                return LogClientRejection(slot, "hero_controller_unavailable");
            }

            var state = controller.CtrlAnimState;
            if (state == ControlAnimationState.Cast ||
                state == ControlAnimationState.ActiveSkill ||
                state == ControlAnimationState.Death ||
                state == ControlAnimationState.Attack)
            {
                return LogClientRejection(slot, "hero_busy");
            }

            if (!isCleanse && !ConsumableBuffRules.CanApply(item.typeBottle))
            {
                return LogClientRejection(slot, "buff_rules_rejected");
            }

            // Expired requests are purged first, so a request that got no answer blocks new ones
            // for at most five seconds.
            var now = Time.unscaledTime;
            RemoveExpiredRequests(now);
            if (_pendingRequests.Count > 0)
            {
                return LogClientRejection(slot, "request_pending");
            }
            if (now < _nextRequestAllowedAt)
            {
                return LogClientRejection(slot, "client_rate_limit");
            }

            var requestId = NextRequestId();
            // A request at 10.00 s blocks the next one until 10.11 s, on top of the one-pending
            // rule.
            _nextRequestAllowedAt = now + 0.11f;
            // Stored before dispatch, so a result that arrives at once still finds its entry.
            _pendingRequests[requestId] = new PendingConsumableRequest(item.item_id, skillId, now);
            var dispatched = heroIdentity.RequestActionBarConsumableUse(
                item.item_id,
                requestId);
            Debug.Log($"[ACTION_BAR_TRACE] side=client stage=request.dispatch entryType=Consumable " +
                      $"itemId={item.item_id} skillId={skillId} " +
                      $"requestId={requestId} dispatched={dispatched}");
            if (dispatched)
            {
                return true;
            }

            // A failed dispatch drops its entry so the next press is not blocked, although the
            // rate limit stays in force.
            _pendingRequests.Remove(requestId);
            return false;
        }

        /// <summary>
        /// Always returns false, so callers can return its result directly.
        /// </summary>
        private static bool LogClientRejection(ActionBarSlot slot, string reason)
        {
            Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=request.rejected entryType=Consumable " +
                             $"itemId={slot?.entryId ?? 0} reason={reason}");
            return false;
        }

        /// <summary>
        /// Consumables keep no cooldown record in progress.
        /// </summary>
        public bool RecordUse(ActionBarSlot slot, ActionBarProgress progress) => false;

        /// <summary>
        /// Counts 1, 2, … and wraps from uint.MaxValue back to 1, so 0 is never issued.
        /// </summary>
        private uint NextRequestId()
        {
            _nextRequestId = _nextRequestId == uint.MaxValue ? 1u : _nextRequestId + 1u;
            return _nextRequestId;
        }

        /// <summary>
        /// Collects ids first because removing from a dictionary while enumerating it throws. A
        /// request started at 3.0 s counts as expired at 8.0 s, since 5.0 is not less than the
        /// timeout.
        /// </summary>
        private void RemoveExpiredRequests(float now)
        {
            if (_pendingRequests.Count == 0)
            {
                return;
            }

            Span<uint> expiredRequestIds = stackalloc uint[MAX_PENDING_REQUESTS];
            var expiredCount = 0;
            foreach (var (requestId, request) in _pendingRequests)
            {
                if (now - request.StartedAt < PENDING_TIMEOUT_SECONDS)
                {
                    continue;
                }

                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=request.timeout entryType=Consumable " +
                                 $"requestId={requestId} itemId={request.ItemId} skillId={request.SkillId}");
                expiredRequestIds[expiredCount++] = requestId;
            }

            for (var i = 0; i < expiredCount; i++)
            {
                _pendingRequests.Remove(expiredRequestIds[i]);
            }
        }

        /// <summary>
        /// Does nothing for the same identity. Otherwise it unhooks the previous identity before
        /// hooking the new one, so results arrive from one identity only.
        /// </summary>
        private void Subscribe(HeroIdentity heroIdentity)
        {
            if (_subscribedHeroIdentity == heroIdentity)
            {
                return;
            }

            if (!ReferenceEquals(_subscribedHeroIdentity, null))
            {
                _subscribedHeroIdentity.ActionBarUseResult -= OnActionBarUseResult;
            }

            _subscribedHeroIdentity = heroIdentity;
            _subscribedHeroIdentity.ActionBarUseResult += OnActionBarUseResult;
        }

        /// <summary>
        /// Ignores ids that are not pending, such as timed-out requests, and server rejections.
        /// Approved cleanse bottles start their support skill's cast if the skill exists and are
        /// reported as used, without the buff rules. Other bottles go through TryExecute.
        /// </summary>
        private void OnActionBarUseResult(uint requestId, bool approved)
        {
            Debug.Log("[ACTION_BAR_TRACE] side=client stage=request.result entryType=Consumable " +
                      $"requestId={requestId} approved={approved} pending={_pendingRequests.ContainsKey(requestId)}");
            if (!_pendingRequests.Remove(requestId, out var request))
            {
                return;
            }
            if (!approved)
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=apply.rejected entryType=Consumable " +
                                 $"requestId={requestId} itemId={request.ItemId} reason=server_rejected");
                return;
            }

            if (((BottleType)request.SkillId).GetCleansedEffectId() != null)
            {
                var gameManager = GameManager.I;
                if (gameManager?.PlayerSkill?.FindSkill(request.SkillId) is ActiveSkillSupport)
                {
                    gameManager.HeroController?.GetCastID(request.SkillId);
                }
                LogConsumableUsed(request.ItemId);
                return;
            }

            if (GameManager.I?.PlayerSkill == null)
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=apply.rejected entryType=Consumable " +
                                 $"requestId={requestId} itemId={request.ItemId} reason=player_skill_unavailable");
                return;
            }

            // If the bag no longer holds the stack, a one-item Bag record is built from the
            // request fields so execution can still proceed.
            var item = FindConsumable(request.ItemId) ?? new Game.Bag.Bag
            {
                item_id = request.ItemId,
                item_amount = 1,
                typeBottle = (BottleType)request.SkillId
            };

            if (!(GameManager.I.PlayerSkill.FindSkill(request.SkillId) is ActiveSkillSupport skill))
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=apply.rejected entryType=Consumable " +
                                 $"requestId={requestId} itemId={request.ItemId} skillId={request.SkillId} " +
                                 "reason=support_skill_not_found");
                return;
            }
            // consumeItem is false, so this path never calls Use_Item.
            var executed = TryExecute(item, skill, consumeItem: false);
            Debug.Log("[ACTION_BAR_TRACE] side=client stage=apply.complete entryType=Consumable " +
                      $"requestId={requestId} itemId={request.ItemId} skillId={request.SkillId} executed={executed}");
        }

        /// <summary>
        /// Checks again on the client that the hero controller exists, the hero is not busy and the
        /// buff rules allow the bottle, removing weaker buffs. It then starts the cast. The item is
        /// consumed only when consumeItem is true, and the use is logged only on success.
        /// </summary>
        private static bool TryExecute(Game.Bag.Bag item, ActiveSkillSupport skill, bool consumeItem)
        {
            if (GameManager.I?.HeroController == null)
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=execute.rejected entryType=Consumable reason=hero_controller_unavailable");
                return false;
            }

            if (item == null || skill == null)
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=execute.rejected entryType=Consumable reason=invalid_item_or_skill");
                return false;
            }

            var state = GameManager.I.HeroController.CtrlAnimState;
            if (state == ControlAnimationState.Cast ||
                state == ControlAnimationState.ActiveSkill ||
                state == ControlAnimationState.Death ||
                state == ControlAnimationState.Attack)
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=execute.rejected entryType=Consumable " +
                                 $"itemId={item.item_id} skillId={skill.skillID} reason=hero_busy state={state}");
                return false;
            }

            if (!ConsumableBuffRules.CanApplyAndRemoveWeaker(item.typeBottle))
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=execute.rejected entryType=Consumable " +
                                 $"itemId={item.item_id} skillId={skill.skillID} reason=buff_rules_rejected");
                return false;
            }

            if (!GameManager.I.HeroController.GetCastID(skill.skillID))
            {
                Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=execute.rejected entryType=Consumable " +
                                 $"itemId={item.item_id} skillId={skill.skillID} reason=cast_start_rejected");
                return false;
            }

            var itemId = item.item_id;
            if (consumeItem)
            {
                GameManager.I.Use_Item(itemId, true);
            }

            LogConsumableUsed(itemId);
            return true;
        }

        /// <summary>
        /// Skips the chat message when the item has no name. Otherwise it posts the localized
        /// used-consumable text with the name as its argument, in cyan.
        /// </summary>
        private static void LogConsumableUsed(int itemId)
        {
            var itemName = ItemData.instance?.Get_Item(itemId)?.ItemName;
            if (string.IsNullOrWhiteSpace(itemName))
            {
                return;
            }

            GLog.I?.AddMessages(
                GLogMessageType.System,
                LocalizationManager.TranslateKey(
                    LockitKey.log_mess_consumable_used,
                    emptyIfNotFound: false),
                new List<object> { itemName },
                Color.cyan);
        }

        /// <summary>
        /// After disposal, later results are ignored because their ids are gone. The id counter and
        /// the rate-limit time are left unchanged.
        /// </summary>
        public void Dispose()
        {
            if (_subscribedHeroIdentity != null)
            {
                _subscribedHeroIdentity.ActionBarUseResult -= OnActionBarUseResult;
            }

            _subscribedHeroIdentity = null;
            _pendingRequests.Clear();
        }

        /// <summary>
        /// Returns the first bag entry with a positive id, a positive amount, a bottle type and the
        /// given id, or null when the bag is missing. An id of 0 or below never matches.
        /// </summary>
        private static Game.Bag.Bag FindConsumable(int itemId)
        {
            var bagItems = GameManager.I?.BagItems;
            if (bagItems == null)
            {
                return null;
            }

            for (var i = 0; i < bagItems.Count; i++)
            {
                var item = bagItems[i];
                if (item is { item_id: > 0, item_amount: > 0, typeBottle: not BottleType.Null } &&
                    item.item_id == itemId)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Snapshot of one request: item, skill, and start time in unscaled seconds.
        /// </summary>
        private readonly struct PendingConsumableRequest
        {
            public PendingConsumableRequest(int itemId, int skillId, float startedAt)
            {
                ItemId = itemId;
                SkillId = skillId;
                StartedAt = startedAt;
            }

            public int ItemId { get; }
            public int SkillId { get; }
            public float StartedAt { get; }
        }
    }
}
