/*
 * Starts a ServerPlayerAdminService inside a ServerWorld with its HTTP listener on a free local
 * port. The tests check it through real HTTP requests and through its async methods called
 * directly. Requests go out through HttpClient while the engine loop is pumped, because the
 * service answers from that loop. Each command finds hero 7 of the stored account, changes him and
 * writes only the touched part, which the repository records as entries such as "currency:7".
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Game.Bag;
using Game.EventSystem;
using Game.Slot.Enum;
using Program.Tests.Authentication;
using PurrNet;
using Server;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // Operators fix heroes through the admin API: online heroes are changed in place, offline ones in storage.
    [Collection("Engine")]
    public class ServerPlayerAdminServiceTests : IDisposable
    {
        private const int Hero = 7;
        private const long Account = ServerWorld.Account;
        /// <summary>
        /// Requests must carry exactly this value as a bearer token.
        /// </summary>
        private const string Token = "test-admin-token";
        private readonly string _prefix;
        private readonly ServerWorld _world;
        private readonly ServerPlayerAdminService _admin;
        /// <summary>
        /// The proxy is turned off so requests to the loopback address go straight to the listener.
        /// </summary>
        private readonly HttpClient _http = new HttpClient(new HttpClientHandler { UseProxy = false });

        public ServerPlayerAdminServiceTests()
        {
            // Each test listens on a port that is free at the time, under the fixed path that the
            // requests post to.
            _prefix = $"http://127.0.0.1:{LocalAuthServer.FreePort()}/woh-admin/";

            // The service reads its switch, token and address when the server scope starts it.
            Environment.SetEnvironmentVariable("WOH_ADMIN_API_ENABLED", "1");
            Environment.SetEnvironmentVariable("WOH_ADMIN_API_TOKEN", Token);
            Environment.SetEnvironmentVariable("WOH_ADMIN_API_PREFIX", _prefix);
            // The variables are cleared even if construction throws, so later scopes do not
            // inherit them.
            try
            {
                _world = new ServerWorld(register: b => b.RegisterEntryPoint<ServerPlayerAdminService>(Lifetime.Singleton).AsSelf());
            }
            finally
            {
                Environment.SetEnvironmentVariable("WOH_ADMIN_API_ENABLED", null);
                Environment.SetEnvironmentVariable("WOH_ADMIN_API_TOKEN", null);
                Environment.SetEnvironmentVariable("WOH_ADMIN_API_PREFIX", null);
            }
            _admin = _world.Container.Resolve<ServerPlayerAdminService>();
            // Stores mage hero 7 for the account; he stays offline, with the default million,
            // until a test spawns him.
            _world.Repository.Add(Account, Hero, ClassType.Mage);
        }

        // Ending the scope stops the listener.
        public void Dispose()
        {
            _http.Dispose();
            EngineLoop.Reset();
        }

        private async Task<(HttpStatusCode, string)> Send(HttpMethod method, string body, string token = Token)
        {
            // Every request, whatever its method, goes to the prefix itself with a JSON body.
            var request = new HttpRequestMessage(method, _prefix) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            // A null token sends no Authorization header at all.
            if (token != null)
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            var sending = _http.SendAsync(request);
            // The listener answers on the engine's loop; frames run while the request is on the wire.
            Assert.True(EngineLoop.RunUntil(() => sending.Wait(5), 2000));
            var response = await sending;
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        private long StoredMoney => BagInventoryHelper.GetCurrencyAmount(_world.Repository.Stored(Hero).Bag);

        [Fact]
        public async Task A_posted_command_with_the_token_changes_the_stored_hero_and_answers_what_it_did()
        {
            // A delta of -250 on the offline hero's million leaves 999750, written as a single
            // currency entry.
            var (status, body) = await Send(HttpMethod.Post, "{\"command\":\"currency_delta\",\"heroId\":7,\"accountId\":900,\"delta\":-250}");

            Assert.Equal(HttpStatusCode.OK, status);
            // The answer reports the new amount and that the hero was offline.
            Assert.Equal("{\"accepted\":true,\"message\":\"currency=999750; online=False\"}", body);
            Assert.Equal(999_750L, StoredMoney);
            Assert.Equal(new[] { "currency:7" }, _world.Repository.Writes);
        }

        [Fact]
        public async Task The_api_takes_only_posts_with_the_exact_bearer_token_and_known_commands()
        {
            // A wrong token and a missing one are both answered with Unauthorized.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Post, "{\"command\":\"heal_full\",\"heroId\":7,\"accountId\":900}", "wrong")).Item1);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Post, "{\"command\":\"heal_full\",\"heroId\":7,\"accountId\":900}", null)).Item1);
            // Any method other than POST gets MethodNotAllowed.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await Send(HttpMethod.Put, "{}")).Item1);
            Assert.Equal((HttpStatusCode.BadRequest, "{\"accepted\":false,\"message\":\"unknown_command\"}"),
                await Send(HttpMethod.Post, "{\"command\":\"make_rich\",\"heroId\":7,\"accountId\":900}"));
            // A body without accountId is refused as invalid_identity.
            Assert.Equal((HttpStatusCode.BadRequest, "{\"accepted\":false,\"message\":\"invalid_identity\"}"),
                await Send(HttpMethod.Post, "{\"command\":\"heal_full\",\"heroId\":7}"));
            // None of the refused requests wrote anything.
            Assert.Empty(_world.Repository.Writes);
        }

        [Fact]
        public async Task An_online_hero_is_changed_in_his_running_state_and_only_the_changed_part_is_saved()
        {
            var player = new PlayerID(10);
            // Spawning the hero puts him online, so admin changes go to his running state.
            var hero = _world.Spawn(player, Hero, "Ann");
            var status = hero.PlayerStatus;
            // These parts start blank, with lv at 1, which is the level the admin call must move
            // to 5.
            status.status = new Attribute { lv = 1 };
            status.statusAdd = new SubAttribute();
            status.statusEquip = new SumEquip();
            status.statusGrowth = new StatusGrowth();
            status.growthSetting = new StatusGrowth();
            status.spAttribute = new SpAttribute();
            status.E = new GameEventSystem();
            // As HeroSpawnNetwork loads him: the live hero keeps his own copy of the saved progress.
            Assert.True(_world.States.TryGet(player, Hero, out var state));
            status.ApplyServerLoadedProgress(state.Status, "HeroSpawn server status load");
            Assert.NotSame(state.Status, status.PlayerStatusProgress);
            // Writes made by the spawn are cleared so only the admin change is counted.
            _world.Repository.Writes.Clear();

            var result = await _admin.SetLevelAsync(Hero, Account, 5);

            Assert.Equal((true, "level=5; online=True"), (result.Accepted, result.Message));
            // A level change writes only the status part.
            Assert.Equal(new[] { "status:7" }, _world.Repository.Writes);
            // The owner's snapshot is built from the live copy, and his next saves write it.
            Assert.Equal((5, 5), (status.status.lv, status.PlayerStatusProgress.playerLevel));
            // Saving the live status and flushing on leave keep level 5 in storage, so the
            // separate live copy does not lose the admin change.
            Assert.True(hero.TrySaveAuthoritativeStatus(status.PlayerStatusProgress));
            Assert.True(await _world.States.FlushPlayerAsync(player, "player_left"));
            Assert.Equal(5, _world.Repository.Stored(Hero).Status.playerLevel);
            // A requested level below 1 is raised to 1.
            Assert.Equal("level=1; online=True", (await _admin.SetLevelAsync(Hero, Account, -3)).Message);
        }

        [Fact]
        public async Task A_refused_or_unsaved_change_is_reported_and_nothing_is_kept()
        {
            // An unknown hero id and a hero on another account both report hero_not_found.
            Assert.Equal("hero_not_found", (await _admin.HealFullAsync(8, Account)).Message);
            Assert.Equal("hero_not_found", (await _admin.HealFullAsync(Hero, Account + 1)).Message);
            // A zero delta and slot index 500 are refused before anything is written.
            Assert.Equal("zero_delta", (await _admin.AddCurrencyAsync(Hero, Account, 0)).Message);
            Assert.Equal("slot_out_of_range", (await _admin.DeleteInventorySlotAsync(Hero, Account, 1, 500)).Message);
            Assert.Empty(_world.Repository.Writes);

            // With writes failing, the change is reported as save_failed and the stored money
            // stays at a million.
            _world.Repository.FailWrites = true;
            var failed = await _admin.SetCurrencyAsync(Hero, Account, 5);
            Assert.Equal((false, "save_failed"), (failed.Accepted, failed.Message));
            Assert.Equal(1_000_000L, StoredMoney);
        }

        [Fact]
        public async Task Money_never_goes_below_zero_and_a_slot_can_be_set_anywhere_in_bag_or_warehouse()
        {
            // A delta far below the balance stops the money at zero instead of going negative.
            Assert.True((await _admin.AddCurrencyAsync(Hero, Account, -5_000_000)).Accepted);
            Assert.Equal(0L, StoredMoney);

            // Here the argument 1 selects the warehouse, and slot 30 lies past the end of its
            // list. The list grows to 31 entries so the item sits exactly at index 30.
            Assert.True((await _admin.GiveOrReplaceInventorySlotAsync(Hero, Account, 1, 30, 3001, 4, EquipmentType.Null, BottleType.Null)).Accepted);
            var warehouse = _world.Repository.Stored(Hero).Bag.warehouseItem;
            Assert.Equal((31, 3001, 4L), (warehouse.Count, warehouse[30].item_id, warehouse[30].item_amount));
            // An amount of 0 is refused as invalid_item_or_slot.
            Assert.Equal("invalid_item_or_slot", (await _admin.GiveOrReplaceInventorySlotAsync(Hero, Account, 0, 0, 3001, 0, EquipmentType.Null, BottleType.Null)).Message);
        }

        [Fact]
        public async Task A_deleted_hero_is_gone_from_storage_and_cannot_be_deleted_twice()
        {
            Assert.True((await _admin.DeleteHeroAsync(Hero, Account)).Accepted);
            Assert.Null(_world.Repository.Stored(Hero));
            // Deleting again finds nothing and reports delete_failed.
            Assert.Equal("delete_failed", (await _admin.DeleteHeroAsync(Hero, Account)).Message);
        }
    }
}
