/*
 * Runs an optional HTTP admin endpoint on the game server and applies admin commands to a hero's
 * saved or live state. Initialize reads environment variables and starts an HttpListener. A
 * background loop accepts POST requests that carry a matching bearer token, reads a JSON command
 * and routes it by name to one of the public command methods. Most commands go through ApplyAsync:
 * it uses the in-memory ServerPlayerState for an online hero, or loads a separate copy from the
 * repository when the hero is offline. It then runs the change, saves it and re-syncs an online
 * hero's owner snapshot. Requests are handled one at a time, because each one is awaited before
 * the next is accepted. Dispose stops the listener and clears the static Current handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Locations;
using Game.Skill;
using Game.Slot.Enum;
using Game.StatusEffects;
using Newtonsoft.Json;
using PurrNet;
using SaveData.DataStorage;
using Server.Diagnostics;
using Server.Persistence;
using UnityEngine;
using VContainer.Unity;

namespace Server
{
    /// <summary>
    /// The container calls Initialize to publish Current and start the listener, and Dispose to
    /// stop it. The public command methods can also be called directly, with or without the HTTP
    /// endpoint.
    /// </summary>
    public sealed class ServerPlayerAdminService : IInitializable, IDisposable
    {
        /// <summary>
        /// These variables are read only in StartHttpListenerFromEnvironment, during Initialize, so
        /// changing them later has no effect on a running instance.
        /// </summary>
        private const string AdminApiEnabledEnv = "WOH_ADMIN_API_ENABLED";
        private const string AdminApiPrefixEnv = "WOH_ADMIN_API_PREFIX";
        private const string AdminApiTokenEnv = "WOH_ADMIN_API_TOKEN";
        /// <summary>
        /// Used when the prefix variable is unset or whitespace. It already ends with '/', which
        /// HttpListener requires of every prefix.
        /// </summary>
        private const string DefaultAdminApiPrefix = "http://127.0.0.1:7779/woh-admin/";

        private readonly IServerPlayerRepository _repository;
        private readonly ServerPlayerStateService _stateService;
        /// <summary>
        /// Created together with _listenerCancellation in StartHttpListenerFromEnvironment and
        /// nulled together by StopHttpListener. The listen loop exits as soon as it sees this field
        /// null or not listening.
        /// </summary>
        private HttpListener _listener;
        private CancellationTokenSource _listenerCancellation;

        /// <summary>
        /// Points at the most recently initialized instance. Dispose clears it only if it still
        /// refers to this instance, so disposing an older instance cannot wipe a newer one.
        /// </summary>
        public static ServerPlayerAdminService Current { get; private set; }

        public ServerPlayerAdminService(IServerPlayerRepository repository, ServerPlayerStateService stateService)
        {
            _repository = repository;
            _stateService = stateService;
        }

        public void Initialize()
        {
            // Current is set before the listener starts, so the public command methods are
            // reachable even when the HTTP API stays disabled.
            Current = this;
            ServerAuthorityLog.Info(default, 0, "admin.service.initialize", "result=created");
            StartHttpListenerFromEnvironment();
        }

        public void Dispose()
        {
            StopHttpListener();
            if (Current == this)
                Current = null;
        }

        private void StartHttpListenerFromEnvironment()
        {
            string enabledRaw = Environment.GetEnvironmentVariable(AdminApiEnabledEnv);
            // Only "1", "true" or "yes" in any letter case turn the API on. Null, empty or any
            // other text leaves it off.
            bool enabled = ResolveBool(enabledRaw);
            string prefixRaw = Environment.GetEnvironmentVariable(AdminApiPrefixEnv);
            // Only whether a token exists is logged, as a bool, so the token value never reaches
            // the log.
            bool hasToken = !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(AdminApiTokenEnv));
            ServerAuthorityLog.Info(
                default,
                0,
                "admin.api.config",
                $"enabledRaw={SafeLogValue(enabledRaw)} enabled={enabled} prefixRaw={SafeLogValue(prefixRaw)} hasToken={hasToken}");

            if (!enabled)
            {
                ServerAuthorityLog.Info(default, 0, "admin.api.start", "result=disabled");
                return;
            }

            string token = Environment.GetEnvironmentVariable(AdminApiTokenEnv);
            // An enabled API with no token does not start, so requests are never accepted without
            // authorization configured.
            if (string.IsNullOrWhiteSpace(token))
            {
                ServerAuthorityLog.Error(default, 0, "admin.api.start", "missing_token env=WOH_ADMIN_API_TOKEN");
                return;
            }

            string prefix = Environment.GetEnvironmentVariable(AdminApiPrefixEnv);
            if (string.IsNullOrWhiteSpace(prefix))
                prefix = DefaultAdminApiPrefix;
            // For example, a prefix configured without a trailing slash, such as one ending in
            // "/admin", becomes ".../admin/".
            if (!prefix.EndsWith("/", StringComparison.Ordinal))
                prefix += "/";

            try
            {
                // The cancellation source is created before Start, so if Start throws, the catch's
                // StopHttpListener cleans up both objects.
                _listenerCancellation = new CancellationTokenSource();
                _listener = new HttpListener();
                _listener.Prefixes.Add(prefix);
                ServerAuthorityLog.Info(default, 0, "admin.api.start", "result=starting prefix=" + prefix);
                _listener.Start();
                // Fire-and-forget: the loop runs on its own and handles its errors inside, so
                // start-up continues without awaiting it.
                ListenForAdminRequestsAsync(token, _listenerCancellation.Token).Forget();
                ServerAuthorityLog.Info(default, 0, "admin.api.start", "result=listening prefix=" + prefix);
            }
            catch (Exception exception)
            {
                ServerAuthorityLog.Error(
                    default,
                    0,
                    "admin.api.start",
                    "result=exception type=" + exception.GetType().Name + " message=" +
                    SanitizeLog(exception.Message));
                // Start can throw, for example when the prefix is already taken or not permitted.
                // Cleaning up returns both fields to null so that a later Dispose is harmless.
                StopHttpListener();
            }
        }

        private void StopHttpListener()
        {
            // Cancelling before Stop/Close means that when the pending GetContextAsync faults, the
            // loop sees a shutdown and does not log it as a listener error.
            _listenerCancellation?.Cancel();
            _listenerCancellation?.Dispose();
            _listenerCancellation = null;

            if (_listener == null)
                return;

            try
            {
                // Stop is called only while listening, but Close is always called. An
                // ObjectDisposedException means the listener was already closed and is ignored.
                // The finally block nulls the field, so a second call returns early.
                if (_listener.IsListening)
                    _listener.Stop();
                _listener.Close();
                ServerAuthorityLog.Info(default, 0, "admin.api.stop", "result=stopped");
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                _listener = null;
            }
        }

        private async UniTaskVoid ListenForAdminRequestsAsync(string token, CancellationToken cancellationToken)
        {
            // The loop ends on cancellation, when _listener becomes null or when the listener
            // stops. Each request is fully handled before the next accept, so a slow command such
            // as a repository load delays every queued request.
            while (!cancellationToken.IsCancellationRequested && _listener != null && _listener.IsListening)
            {
                HttpListenerContext context = null;
                try
                {
                    // context is assigned only after a request is accepted, which lets the generic
                    // catch tell an accept failure (context still null) from a handling failure.
                    context = await _listener.GetContextAsync();
                    await HandleAdminRequestAsync(context, token);
                }
                catch (ObjectDisposedException)
                {
                    // The listener was closed, which is the normal shutdown path, so the loop
                    // exits without logging.
                    break;
                }
                catch (HttpListenerException)
                {
                    // During shutdown this exception is expected and stays silent. Otherwise it is
                    // logged, and the while condition decides whether to keep accepting.
                    if (!cancellationToken.IsCancellationRequested)
                        ServerAuthorityLog.Error(default, 0, "admin.api.listen", "listener_exception");
                }
                catch (Exception exception)
                {
                    ServerAuthorityLog.Error(
                        default,
                        0,
                        "admin.api.listen",
                        "type=" + exception.GetType().Name);
                    // Only a failure after accepting, such as malformed JSON making
                    // DeserializeObject throw, gets a 500 reply. The exception type is logged, but
                    // not its message.
                    if (context != null)
                        await WriteAdminResponseAsync(context, 500, AdminCommandResult.Rejected("internal_error"));
                }
            }
        }

        private async UniTask HandleAdminRequestAsync(HttpListenerContext context, string token)
        {
            // Logged before the method and token checks, so unauthorized and wrong-method requests
            // also leave a trace.
            ServerAuthorityLog.Info(
                default,
                0,
                "admin.api.request",
                $"method={context.Request.HttpMethod} path={context.Request.RawUrl} remote={context.Request.RemoteEndPoint}");

            // The comparison is exact and case-sensitive. Every method other than "POST" gets 405
            // before the body is read.
            if (context.Request.HttpMethod != "POST")
            {
                ServerAuthorityLog.Reject(default, 0, "admin.api.request", "method_not_allowed");
                await WriteAdminResponseAsync(context, 405, AdminCommandResult.Rejected("method_not_allowed"));
                return;
            }

            string authorization = context.Request.Headers["Authorization"];
            // The header must equal "Bearer " plus the configured token exactly, compared
            // ordinally. A missing header is null and fails the check with 401.
            if (!string.Equals(authorization, "Bearer " + token, StringComparison.Ordinal))
            {
                ServerAuthorityLog.Reject(default, 0, "admin.api.request", "unauthorized");
                await WriteAdminResponseAsync(context, 401, AdminCommandResult.Rejected("unauthorized"));
                return;
            }

            using StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding);
            string requestJson = await reader.ReadToEndAsync();
            // An empty body deserializes to null, which ExecuteAdminApiCommandAsync rejects as
            // "empty_request". Invalid JSON throws instead and reaches the loop's generic catch,
            // which replies with 500.
            AdminApiCommandRequest request = JsonConvert.DeserializeObject<AdminApiCommandRequest>(requestJson);
            ServerAuthorityLog.Info(
                default,
                request?.heroId ?? 0,
                "admin.api.command",
                $"command={request?.command ?? "null"} payloadBytes={requestJson?.Length ?? 0}");
            DateTimeOffset commandStarted = DateTimeOffset.UtcNow;
            AdminCommandResult result = await ExecuteAdminApiCommandAsync(request);
            // The measured time covers the whole command, including any repository load, the save
            // and the after-save actions.
            double elapsedMs = (DateTimeOffset.UtcNow - commandStarted).TotalMilliseconds;
            ServerAuthorityLog.Info(
                default,
                request?.heroId ?? 0,
                "admin.api.command",
                $"command={request?.command ?? "null"} accepted={result.Accepted} elapsedMs={elapsedMs:0} message={SanitizeLog(result.Message)}");
            // Every rejection maps to 400, including hero_not_found, player_offline and
            // save_failed. Only an accepted result gives 200.
            await WriteAdminResponseAsync(context, result.Accepted ? 200 : 400, result);
        }

        private async UniTask WriteAdminResponseAsync(
            HttpListenerContext context,
            int statusCode,
            AdminCommandResult result)
        {
            // The reply carries only accepted and message, with the same text the command
            // produced, so callers tell outcomes apart by message.
            AdminApiCommandResponse response = new AdminApiCommandResponse
            {
                accepted = result.Accepted,
                message = result.Message
            };
            string json = JsonConvert.SerializeObject(response);
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;
            // The length is set before writing, because HttpListener sends the headers with the
            // first body write.
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            // Close finishes the response and releases the connection. The handler never closes it
            // any other way.
            context.Response.Close();
        }

        private UniTask<AdminCommandResult> ExecuteAdminApiCommandAsync(AdminApiCommandRequest request)
        {
            if (request == null)
                return UniTask.FromResult(AdminCommandResult.Rejected("empty_request"));

            // Command names are matched exactly and case-sensitively. All commands read their
            // arguments from the same flat request, and fields a command does not use are ignored.
            // complete_quest and reset_quest share SetQuestStateAsync, differing only in its flag.
            return request.command switch
            {
                "currency_set" => SetCurrencyAsync(request.heroId, request.accountId, request.amount),
                "currency_delta" => AddCurrencyAsync(request.heroId, request.accountId, request.delta),
                "set_level" => SetLevelAsync(request.heroId, request.accountId, request.level),
                "heal_full" => HealFullAsync(request.heroId, request.accountId),
                "set_dead_state" => SetDeadStateAsync(request.heroId, request.accountId, request.isDead),
                "rescue_teleport" => SetRescueTeleportAsync(request.heroId, request.accountId, new Vector3(request.x, request.y, request.z), request.location),
                "force_disconnect" => ForceDisconnectAsync(request.heroId, request.accountId),
                "delete_hero" => DeleteHeroAsync(request.heroId, request.accountId),
                "clear_buffs" => ClearBuffsAsync(request.heroId, request.accountId),
                "give_item" => GiveOrReplaceInventorySlotAsync(request.heroId, request.accountId, request.containerType, request.slotIndex, request.itemId, request.amount, request.equipmentType, request.bottleType),
                "delete_inventory_slot" => DeleteInventorySlotAsync(request.heroId, request.accountId, request.containerType, request.slotIndex),
                "remove_broken_items" => RemoveBrokenItemsAsync(request.heroId, request.accountId, request.validItemIds),
                "upsert_skill" => UpsertSkillAsync(request.heroId, request.accountId, request.skillId, request.level),
                "delete_skill" => DeleteSkillAsync(request.heroId, request.accountId, request.skillId),
                "complete_quest" => SetQuestStateAsync(request.heroId, request.accountId, request.questId, true),
                "reset_quest" => SetQuestStateAsync(request.heroId, request.accountId, request.questId, false),
                "remove_quest_progress" => RemoveQuestProgressAsync(request.heroId, request.accountId, request.questId),
                _ => UniTask.FromResult(AdminCommandResult.Rejected("unknown_command"))
            };
        }

        private static bool ResolveBool(string value)
        {
            return string.Equals(value, "1", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whitespace-only values show as "&lt;empty&gt;", so an unset variable is easy to see in
        /// the config log.
        /// </summary>
        private static string SafeLogValue(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? "<empty>" : SanitizeLog(value);
        }

        /// <summary>
        /// Newlines, carriage returns and tabs become spaces, so a value cannot split or misalign a
        /// log entry.
        /// </summary>
        private static string SanitizeLog(string value)
        {
            return string.IsNullOrEmpty(value)
                ? string.Empty
                : value.Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
        }

        /// <summary>
        /// A negative amount is clamped to 0 before it is written. Only the bag's currency is
        /// saved, through ApplyCurrencyAsync.
        /// </summary>
        public UniTask<AdminCommandResult> SetCurrencyAsync(int heroId, long accountId, long amount)
        {
            return ApplyCurrencyAsync(heroId, accountId, "admin.currency.set", state =>
            {
                return BagInventoryHelper.TrySetCurrencyAmount(state.Bag, Math.Max(0, amount))
                    ? AdminCommandResult.Success("currency_set")
                    : AdminCommandResult.Rejected("currency_slot_unavailable");
            });
        }

        public UniTask<AdminCommandResult> AddCurrencyAsync(int heroId, long accountId, long delta)
        {
            return ApplyCurrencyAsync(heroId, accountId, "admin.currency.add", state =>
            {
                // A zero delta is rejected before anything changes, so nothing is saved.
                if (delta == 0)
                    return AdminCommandResult.Rejected("zero_delta");
                long current = BagInventoryHelper.GetCurrencyAmount(state.Bag);
                // Adding is capped instead of wrapping. For example, with current = long.MaxValue
                // - 5 and delta = 10, the check is true and next is long.MaxValue. A negative
                // result is then raised to 0; for example, current 30 and delta -50 give 0.
                long next = delta > 0 && current > long.MaxValue - delta
                    ? long.MaxValue
                    : current + delta;
                if (next < 0)
                    next = 0;

                // The success message reports the new total. ApplyAsync then appends the online
                // flag to it.
                return BagInventoryHelper.TrySetCurrencyAmount(state.Bag, next)
                    ? AdminCommandResult.Success($"currency={next}")
                    : AdminCommandResult.Rejected("currency_slot_unavailable");
            });
        }

        public UniTask<AdminCommandResult> SetLevelAsync(int heroId, long accountId, int level)
        {
            return ApplyStatusAsync(heroId, accountId, "admin.level.set", status =>
            {
                // There is no upper bound here; 0 or a negative level becomes 1.
                status.playerLevel = Math.Max(1, level);
                return AdminCommandResult.Success($"level={status.playerLevel}");
            });
        }

        public UniTask<AdminCommandResult> HealFullAsync(int heroId, long accountId)
        {
            return ApplyStatusAsync(heroId, accountId, "admin.vitals.heal_full", status =>
            {
                // Current HP and MP are set to their maximums. A negative maximum gives 0.
                status.currentHp = Math.Max(0, status.currentHpMax);
                status.currentMp = Math.Max(0, status.currentMpMax);
                return AdminCommandResult.Success($"hp={status.currentHp} mp={status.currentMp}");
            });
        }

        public UniTask<AdminCommandResult> SetDeadStateAsync(int heroId, long accountId, bool isDead)
        {
            return ApplyStatusAsync(heroId, accountId, "admin.dead_state.set", status =>
            {
                // Only the flag changes. HP and MP keep their values.
                status.isDead = isDead;
                return AdminCommandResult.Success($"isDead={isDead}");
            });
        }

        public UniTask<AdminCommandResult> SetRescueTeleportAsync(
            int heroId,
            long accountId,
            Vector3 position,
            LocationsType location)
        {
            // Calls ApplyAsync directly rather than ApplyStatusAsync. It saves status only, and
            // instead of copying progress into PlayerStatus, it moves a spawned hero through the
            // afterSave callback. It also clears isDead, so a dead hero comes back alive at the
            // target.
            return ApplyAsync(heroId, accountId, "admin.teleport.rescue", state =>
            {
                if (state.Status == null)
                    state.SetStatus(new PlayerStatusProgress());
                state.Status.CurrentPosition = position;
                state.Status.currentLocation = location;
                state.Status.isDead = false;
                return AdminCommandResult.Success($"location={location} position={position}");
            }, state => _repository.SaveHeroStatusAsync(state.AccountId, state.HeroId, state.Status),
            _ =>
            {
                // Runs only after a successful save. If no server hero object exists, only the
                // saved position changes and nothing moves in the world.
                if (HeroIdentity.TryFindServerHero(heroId, accountId, out HeroIdentity identity))
                    identity.ApplyAdminTeleportOnServer(position, location);
            });
        }

        /// <summary>
        /// Bypasses ApplyAsync, so nothing is loaded or saved. It acts only on a hero that has a
        /// spawned object with a network owner.
        /// </summary>
        public UniTask<AdminCommandResult> ForceDisconnectAsync(int heroId, long accountId)
        {
            if (!IsValidAdminIdentity(heroId, accountId))
                return UniTask.FromResult(AdminCommandResult.Rejected("invalid_identity"));
            if (!HeroIdentity.TryFindServerHero(heroId, accountId, out HeroIdentity identity) ||
                !identity.owner.HasValue)
            {
                // Covers both a hero with no spawned object and one whose object has no owner.
                return UniTask.FromResult(AdminCommandResult.Rejected("player_offline"));
            }

            PlayerID player = identity.owner.Value;
            NetworkManager networkManager = NetworkManager.main;
            if (networkManager == null || !networkManager.isServer || networkManager.playerModule == null)
                return UniTask.FromResult(AdminCommandResult.Rejected("server_network_unavailable"));

            ServerAuthorityLog.Info(player, heroId, "admin.disconnect.force", "result=requested");
            // The result confirms only that the kick was requested, not that the player has
            // already disconnected.
            networkManager.playerModule.KickPlayer(player);
            return UniTask.FromResult(AdminCommandResult.Success($"disconnect_requested player={player}"));
        }

        /// <summary>
        /// Order of steps: mark the player as deleting, request the kick, clear runtime state
        /// without a save, delete in the repository, and finally remove the mark. The mark covers
        /// the whole deletion, including a failed or throwing delete.
        /// </summary>
        public async UniTask<AdminCommandResult> DeleteHeroAsync(int heroId, long accountId)
        {
            if (!IsValidAdminIdentity(heroId, accountId))
                return AdminCommandResult.Rejected("invalid_identity");

            PlayerID? onlinePlayer = null;
            if (HeroIdentity.TryFindServerHero(heroId, accountId, out HeroIdentity identity) &&
                identity.owner.HasValue)
            {
                onlinePlayer = identity.owner.Value;
                // _stateService is optional. When it is null, the mark and clear steps are skipped
                // and deletion still continues.
                _stateService?.MarkPlayerDeleting(onlinePlayer.Value);
                NetworkManager networkManager = NetworkManager.main;
                // If the network layer is unavailable, no kick happens, but the hero is still
                // deleted from storage.
                if (networkManager != null && networkManager.isServer && networkManager.playerModule != null)
                {
                    ServerAuthorityLog.Info(
                        onlinePlayer.Value,
                        heroId,
                        "admin.hero.delete.kick",
                        "result=requested");
                    networkManager.playerModule.KickPlayer(onlinePlayer.Value);
                }
            }

            try
            {
                if (onlinePlayer.HasValue)
                {
                    // Runtime state and the bag snapshot are cleared before the repository delete,
                    // so these in-memory copies are gone before the rows are.
                    _stateService?.ClearRuntimeStateWithoutSave(onlinePlayer.Value);
                    ServerBagSnapshotService.Current?.Clear(onlinePlayer.Value);
                }

                // A null return signals that the delete failed. A non-null state is used only as a
                // success check.
                ServerAccountData deletedState = await _repository.DeleteHeroAsync(accountId, heroId);
                if (deletedState == null)
                {
                    ServerAuthorityLog.Error(
                        onlinePlayer ?? default,
                        heroId,
                        "admin.hero.delete",
                        "delete_failed");
                    return AdminCommandResult.Rejected("delete_failed");
                }

                ServerAuthorityLog.Info(
                    onlinePlayer ?? default,
                    heroId,
                    "admin.hero.delete",
                    $"result=success online={onlinePlayer.HasValue}");
                return AdminCommandResult.Success($"hero_deleted online={onlinePlayer.HasValue}");
            }
            finally
            {
                // In finally, so the deleting mark is removed even when the delete returns null or
                // throws.
                if (onlinePlayer.HasValue)
                    _stateService?.UnmarkPlayerDeleting(onlinePlayer.Value);
            }
        }

        /// <summary>
        /// The whole buff progress is replaced with an empty effect list stamped with the current
        /// Unix time. The default full-state save in ApplyAsync then persists it.
        /// </summary>
        public UniTask<AdminCommandResult> ClearBuffsAsync(int heroId, long accountId)
        {
            return ApplyAsync(heroId, accountId, "admin.buffs.clear", state =>
            {
                state.SetBuff(new BuffProgress
                {
                    lastSaveTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    playerStatusEffects = new List<StatusEffectProgress>()
                });
                return AdminCommandResult.Success("buffs_cleared");
            });
        }

        /// <summary>
        /// Overwrites whatever the slot holds and grows the container as needed. For example, with
        /// slotIndex 5 on a 3-entry list, EnsureSlotCount adds empty entries at indices 3, 4 and 5,
        /// and then index 5 gets the item.
        /// </summary>
        public UniTask<AdminCommandResult> GiveOrReplaceInventorySlotAsync(
            int heroId,
            long accountId,
            int containerType,
            int slotIndex,
            int itemId,
            long amount,
            EquipmentType equipmentType,
            BottleType bottleType)
        {
            return ApplyAsync(heroId, accountId, "admin.inventory.slot_set", state =>
            {
                // Checked before a missing bag is created, so a rejected request leaves state as
                // it was.
                if (itemId <= 0 || amount <= 0 || slotIndex < 0)
                    return AdminCommandResult.Rejected("invalid_item_or_slot");

                if (state.Bag == null)
                    state.SetInventory(new BagProgress());

                // containerType 1 selects the warehouse. Any other value, including negative ones,
                // selects the bag.
                List<Bag> items = ResolveContainer(state.Bag, containerType);
                EnsureSlotCount(items, slotIndex + 1);
                items[slotIndex] = new Bag
                {
                    item_id = itemId,
                    item_amount = amount,
                    equipmentType = equipmentType,
                    typeBottle = bottleType,
                    isEquip = false,
                    isItem = false
                };
                return AdminCommandResult.Success($"container={containerType} slot={slotIndex} item={itemId} amount={amount}");
            });
        }

        public UniTask<AdminCommandResult> DeleteInventorySlotAsync(
            int heroId,
            long accountId,
            int containerType,
            int slotIndex)
        {
            return ApplyAsync(heroId, accountId, "admin.inventory.slot_delete", state =>
            {
                // Unlike giving an item, deleting never grows the list: an index past the end is
                // rejected.
                if (state.Bag == null || slotIndex < 0)
                    return AdminCommandResult.Rejected("missing_bag_or_invalid_slot");
                List<Bag> items = ResolveContainer(state.Bag, containerType);
                if (slotIndex >= items.Count)
                    return AdminCommandResult.Rejected("slot_out_of_range");
                // The slot gets an empty Bag rather than being removed, so later slots keep their
                // indices.
                items[slotIndex] = new Bag();
                return AdminCommandResult.Success($"container={containerType} slot={slotIndex}");
            });
        }

        /// <summary>
        /// validItemIds is the full list of allowed item IDs sent by the caller. Any stack or
        /// equipped item whose ID is not on the list counts as broken and is cleared.
        /// </summary>
        public UniTask<AdminCommandResult> RemoveBrokenItemsAsync(
            int heroId,
            long accountId,
            IReadOnlyCollection<int> validItemIds)
        {
            return ApplyAsync(heroId, accountId, "admin.inventory.remove_broken", state =>
            {
                if (state.Bag == null || validItemIds == null)
                    return AdminCommandResult.Rejected("missing_bag_or_catalog");
                int removed = 0;
                // Bag and warehouse are both scanned. Each cleared stack adds 1 to removed,
                // whatever its amount.
                removed += RemoveMissingItems(state.Bag.bagItem, validItemIds);
                removed += RemoveMissingItems(state.Bag.warehouseItem, validItemIds);
                if (state.Equipment?.slotEquipment != null)
                {
                    for (int i = 0; i < state.Equipment.slotEquipment.Count; i++)
                    {
                        Game.Slot.SlotEquipment slot = state.Equipment.slotEquipment[i];
                        // For equipment, only item_id is reset to 0 and the slot's other fields
                        // stay. Each lookup is a linear scan, so cost grows with slots times
                        // catalog size.
                        if (slot != null && slot.item_id > 0 && !ContainsItemId(validItemIds, slot.item_id))
                        {
                            slot.item_id = 0;
                            removed++;
                        }
                    }
                }
                return AdminCommandResult.Success($"removed={removed}");
            });
        }

        public UniTask<AdminCommandResult> UpsertSkillAsync(int heroId, long accountId, int skillId, int level)
        {
            return ApplyStatusAsync(heroId, accountId, "admin.skill.upsert", status =>
            {
                // Skill ID and level must both be positive. Setting one level covers both adding a
                // new skill and changing an existing one.
                if (skillId <= 0 || level <= 0)
                    return AdminCommandResult.Rejected("invalid_skill");
                status.SetSkillLevel(skillId, level);
                return AdminCommandResult.Success($"skill={skillId} level={level}");
            });
        }

        public UniTask<AdminCommandResult> DeleteSkillAsync(int heroId, long accountId, int skillId)
        {
            return ApplyStatusAsync(heroId, accountId, "admin.skill.delete", status =>
            {
                if (skillId <= 0)
                    return AdminCommandResult.Rejected("invalid_skill");
                // Deleting is done by setting the skill's level to 0 through the same
                // SetSkillLevel call used by upsert.
                status.SetSkillLevel(skillId, 0);
                return AdminCommandResult.Success($"skill={skillId}");
            });
        }

        public UniTask<AdminCommandResult> SetQuestStateAsync(int heroId, long accountId, int questId, bool complete)
        {
            // The flag picks the log operation name as well as the target state.
            return ApplyAsync(heroId, accountId, complete ? "admin.quest.complete" : "admin.quest.reset", state =>
            {
                if (questId <= 0)
                    return AdminCommandResult.Rejected("invalid_quest");
                if (state.Quest == null)
                    state.SetQuest(new QuestProgress());
                QuestProgress targetQuest = state.Quest;
                // Makes sure the list exists before FindQuest and Add use it.
                targetQuest.QuestProgressData ??= new List<QuestProgressData>();

                // The first matching entry is updated. If there is none, a new entry is added so
                // the state can be forced for a quest never started.
                QuestProgressData quest = FindQuest(state.Quest, questId);
                if (quest == null)
                {
                    quest = new QuestProgressData { QuestId = questId };
                    state.Quest.QuestProgressData.Add(quest);
                }

                quest.IsComplete = complete;
                // IsRewarded follows IsComplete, so completing marks the quest rewarded and
                // resetting clears both.
                quest.IsRewarded = complete;
                // Only a reset clears progress counters and sets the pending step reward index to
                // -1. Completing leaves the counters as they were.
                if (!complete)
                {
                    quest.CurrentCondition = 0;
                    quest.CurrentEnemyCount = 0;
                    quest.CurrentItemCount = 0;
                    quest.PendingStepRewardConditionIndex = -1;
                }
                return AdminCommandResult.Success($"quest={questId} complete={complete}");
            });
        }

        public UniTask<AdminCommandResult> RemoveQuestProgressAsync(int heroId, long accountId, int questId)
        {
            return ApplyAsync(heroId, accountId, "admin.quest.remove_progress", state =>
            {
                if (questId <= 0)
                    return AdminCommandResult.Rejected("invalid_quest");
                // Missing quest data counts as success with removed=0, and ApplyAsync still saves.
                if (state.Quest?.QuestProgressData == null)
                    return AdminCommandResult.Success($"quest={questId} removed=0");

                int removed = 0;
                // Walks backwards so RemoveAt does not shift entries not yet visited. Every entry
                // with this questId is removed, including duplicates.
                for (int i = state.Quest.QuestProgressData.Count - 1; i >= 0; i--)
                {
                    QuestProgressData quest = state.Quest.QuestProgressData[i];
                    if (quest == null || quest.QuestId != questId)
                        continue;
                    state.Quest.QuestProgressData.RemoveAt(i);
                    removed++;
                }

                return AdminCommandResult.Success($"quest={questId} removed={removed}");
            });
        }

        /// <summary>
        /// Creates a missing status before calling mutate. Only the status is saved, through
        /// SaveHeroStatusAsync. The live-copy push below depends on finding a spawned hero, not on
        /// ApplyAsync's online flag.
        /// </summary>
        private UniTask<AdminCommandResult> ApplyStatusAsync(
            int heroId,
            long accountId,
            string operation,
            Func<PlayerStatusProgress, AdminCommandResult> mutate)
        {
            return ApplyAsync(heroId, accountId, operation, state =>
            {
                if (state.Status == null)
                    state.SetStatus(new PlayerStatusProgress());
                AdminCommandResult result = mutate(state.Status);
                // An online hero's PlayerStatus keeps its own copy of the progress, which the owner's
                // snapshot and the later saves are built from, so it takes the change too.
                if (result.Accepted && HeroIdentity.TryFindServerHero(heroId, accountId, out HeroIdentity identity))
                    identity.PlayerStatus?.ApplyServerLoadedProgress(state.Status, "admin status command");
                return result;
            }, state => _repository.SaveHeroStatusAsync(state.AccountId, state.HeroId, state.Status));
        }

        /// <summary>
        /// Creates a missing bag and its storage before calling mutate, so currency helpers always
        /// have a bag. Only the bag is saved, through SaveHeroCurrencyAsync.
        /// </summary>
        private UniTask<AdminCommandResult> ApplyCurrencyAsync(
            int heroId,
            long accountId,
            string operation,
            Func<ServerPlayerState, AdminCommandResult> mutate)
        {
            return ApplyAsync(heroId, accountId, operation, state =>
            {
                if (state.Bag == null)
                    state.SetInventory(new BagProgress());
                BagInventoryHelper.EnsureBagStorage(state.Bag);
                return mutate(state);
            }, state => _repository.SaveHeroCurrencyAsync(state.AccountId, state.HeroId, state.Bag));
        }

        /// <summary>
        /// Shared pipeline: check identity, get the live or stored state, run mutate once, save,
        /// run afterSave, then sync an online hero's snapshot. A rejection from mutate stops the
        /// pipeline before anything is saved.
        /// </summary>
        private async UniTask<AdminCommandResult> ApplyAsync(
            int heroId,
            long accountId,
            string operation,
            Func<ServerPlayerState, AdminCommandResult> mutate,
            Func<ServerPlayerState, UniTask<bool>> save = null,
            Action<ServerPlayerState> afterSave = null)
        {
            // Checked before any lookup, so IDs of 0 or below never reach the state service or
            // repository.
            if (!IsValidAdminIdentity(heroId, accountId))
                return AdminCommandResult.Rejected("invalid_identity");

            ServerPlayerState state = null;
            // When online, mutate edits the live in-memory state object directly. When offline, it
            // edits a separate copy built from storage.
            bool online = _stateService != null && _stateService.TryGetByHero(heroId, accountId, out state);
            if (!online)
            {
                ServerHeroStateData data = await _repository.LoadHeroStateAsync(accountId, heroId);
                if (data == null)
                    return AdminCommandResult.Rejected("hero_not_found");
                // The offline copy uses a default PlayerID and empty statistics, so log entries
                // for offline heroes carry the default player.
                state = new ServerPlayerState(
                    default,
                    data.AccountId,
                    data.HeroId,
                    data.Status,
                    data.Bag,
                    data.Equipment,
                    data.Quest,
                    data.Buff,
                    data.ActionBar,
                    new ServerPlayerStatisticsData());
            }

            AdminCommandResult result = mutate(state);
            if (!result.Accepted)
            {
                ServerAuthorityLog.Reject(state.Player, heroId, operation, result.Message);
                return result;
            }

            // With no save delegate, the whole hero state is written. Callers pass a narrower
            // save, such as status or bag only, to limit what is written.
            save ??= stateToSave => _repository.SaveHeroStateAsync(new ServerHeroStateData(
                stateToSave.AccountId,
                stateToSave.HeroId,
                stateToSave.Status,
                stateToSave.Bag,
                stateToSave.Equipment,
                stateToSave.Quest,
                stateToSave.Buff,
                stateToSave.ActionBar));
            // A failed save returns save_failed before afterSave and the snapshot sync run.
            if (!await save(state))
            {
                ServerAuthorityLog.Error(state.Player, heroId, operation, "save_failed");
                return AdminCommandResult.Rejected("save_failed");
            }
            afterSave?.Invoke(state);

            // Only an online hero whose server object exists gets its owner snapshot re-sent.
            if (online && HeroIdentity.TryFindServerHero(heroId, accountId, out HeroIdentity identity))
                identity.SyncOwnerStateSnapshot();
            ServerAuthorityLog.Info(
                state.Player,
                heroId,
                operation,
                $"result=success online={online} details={result.Message}");
            // Appends the online flag to the message. For example, "currency=500" becomes
            // "currency=500; online=True".
            return AdminCommandResult.Success($"{result.Message}; online={online}");
        }

        /// <summary>
        /// Both IDs must be positive. Zero, meaning an unset request field, is rejected like any
        /// negative value.
        /// </summary>
        private static bool IsValidAdminIdentity(int heroId, long accountId)
        {
            return heroId > 0 && accountId > 0;
        }

        private static List<Bag> ResolveContainer(BagProgress bag, int containerType)
        {
            // A missing list is created and stored on the bag before it is returned, so callers
            // can always write into it.
            return containerType == 1
                ? bag.warehouseItem ?? (bag.warehouseItem = new List<Bag>())
                : bag.bagItem ?? (bag.bagItem = new List<Bag>());
        }

        /// <summary>
        /// Pads with empty Bag entries up to requiredCount. It does nothing if the list is already
        /// long enough and never shrinks it.
        /// </summary>
        private static void EnsureSlotCount(List<Bag> items, int requiredCount)
        {
            for (int i = items.Count; i < requiredCount; i++)
                items.Add(new Bag());
        }

        /// <summary>
        /// Broken stacks are replaced with empty Bags instead of being removed, so slot positions
        /// stay the same. The return value counts cleared stacks.
        /// </summary>
        private static int RemoveMissingItems(List<Bag> items, IReadOnlyCollection<int> validItemIds)
        {
            if (items == null)
                return 0;
            int removed = 0;
            for (int i = 0; i < items.Count; i++)
            {
                Bag stack = items[i];
                // Null entries, empty slots (item_id 0 or below) and listed IDs are all left
                // alone.
                if (stack == null || stack.item_id <= 0 || ContainsItemId(validItemIds, stack.item_id))
                    continue;
                items[i] = new Bag();
                removed++;
            }
            return removed;
        }

        /// <summary>
        /// A null list contains nothing. The check is a linear scan, with no set lookup.
        /// </summary>
        private static bool ContainsItemId(IReadOnlyCollection<int> itemIds, int itemId)
        {
            if (itemIds == null)
                return false;
            foreach (int candidate in itemIds)
            {
                if (candidate == itemId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry with this questId, or null when the progress, its list or a
        /// match is missing.
        /// </summary>
        private static QuestProgressData FindQuest(QuestProgress progress, int questId)
        {
            if (progress?.QuestProgressData == null)
                return null;
            for (int i = 0; i < progress.QuestProgressData.Count; i++)
            {
                QuestProgressData quest = progress.QuestProgressData[i];
                if (quest != null && quest.QuestId == questId)
                    return quest;
            }
            return null;
        }
    }
}
