/*
 * Drives the game scene's entry against a real VContainer scope. The test builds a child of
 * GameLifetimeScope holding the storages and progress objects, publishes it through
 * MonoHelper.Scope, gives HeroProgress a current hero and listens on GameEventSystem.
 * GameScene.OnNavigatedTo then loads the save parts while EngineLoop runs, and the test checks
 * that six loaded events fire in a fixed order and that status data exists afterwards. The static
 * scope and OnceOnScene.Instance are set by hand and cleared at the end, since they outlive the
 * test.
 */
using System.Collections.Generic;
using System.Reflection;
using Client.VContainer;
using Data;
using Game.Content;
using Game.EventSystem;
using Game.Locations;
using Navigation;
using Navigation.Scenes.Game;
using NorroVel.Tools;
using NorroVel.VContainer;
using PurrNet;
using SaveData;
using SaveData.DataStorage;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Game
{
    // Entering the game loads each part of the hero's save and tells its listeners (bag, buffs, quests, equipment, skills, status).
    [Collection("Engine")]
    public class EnterGameTests
    {
        [Fact]
        public void Entering_the_game_raises_every_loaded_event_in_load_order()
        {
            EngineLoop.Reset();
            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            // Only the server is started here; the test never waits for a client.
            network.StartServer();
            var root = new GameObject("GameLifetimeScope").AddComponent<GameLifetimeScope>();
            // The client scope's registrations that the game scene and its storages use.
            var scope = root.CreateChild(builder =>
            {
                builder.RegisterInstance(network);
                builder.RegisterInstance(new WorldContent());
                builder.Register<AppData>(Lifetime.Singleton).AsSelf();
                builder.Register<GameEventSystem>(Lifetime.Singleton).AsSelf();
                builder.Register<NavigationService>(Lifetime.Singleton).AsSelf();
                builder.Register<HeroProfileNetworkService>(Lifetime.Singleton).As<IHeroProfileService>();
                builder.Register<HeroProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<HeroStorage>(Lifetime.Singleton).AsSelf();
                builder.Register<BagProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<BagStorage>(Lifetime.Singleton).AsSelf();
                builder.Register<BuffProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<BuffStorage>(Lifetime.Singleton).AsSelf();
                builder.Register<QuestProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<QuestStorage>(Lifetime.Singleton).AsSelf();
                builder.Register<QuestNpcMarkerProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<QuestNpcMarkerStorage>(Lifetime.Singleton).AsSelf();
                builder.Register<SlotProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<EquipmentStorage>(Lifetime.Singleton).AsSelf();
                builder.Register<ActionBarProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<ActionBarStorage>(Lifetime.Singleton).AsSelf();
                builder.Register<PlayerStatusProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<StatusStorage>(Lifetime.Singleton).AsSelf();
            });
            // Scope is set through reflection, so code that reaches the container via
            // MonoHelper.Scope resolves from this child scope.
            typeof(MonoHelper).GetProperty(nameof(MonoHelper.Scope)).SetValue(null, scope);

            var heroes = scope.Container.Resolve<HeroProgress>();
            // The hero list is reset to its defaults, then a single hero, id 7, is added and
            // flagged isCurrent.
            heroes.InitializeDefault();
            heroes.Add(new Hero { id = 7, name = "Ann", isCurrent = true });

            // Names are recorded in arrival order, so the final assert checks both that each event
            // fired and the order they fired in.
            var loaded = new List<string>();
            var e = scope.Container.Resolve<GameEventSystem>();
            e.BagPlayerLoaded += () => loaded.Add("bag");
            e.BaffPlayerLoaded += () => loaded.Add("buffs");
            e.QuestPlayerLoaded += () => loaded.Add("quests");
            e.EquipmentPlayerLoaded += () => loaded.Add("equipment");
            e.SkillPlayerLoaded += () => loaded.Add("skills");
            e.LoadPlayerStatus += () => loaded.Add("status");

            // The shared camera the game scene turns off while it is shown.
            var onceObject = new GameObject("OnceOnScene");
            // The GameObject is made inactive before AddComponent, so Unity does not run the
            // component's Awake. Instance and the private _camera field are then set directly.
            onceObject.SetActive(false);
            OnceOnScene.Instance = onceObject.AddComponent<OnceOnScene>();
            typeof(OnceOnScene).GetField("_camera", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(OnceOnScene.Instance, new GameObject("Camera").AddComponent<Camera>());
            var sceneObject = new GameObject("GameScene");
            // The scene object is also inactive, so no Unity callbacks run before Inject fills in
            // its dependencies.
            sceneObject.SetActive(false);
            var scene = sceneObject.AddComponent<GameScene>();
            scope.Container.Inject(scene);

            // The loads finish only while the loop runs, so it is pumped until all six events have
            // arrived, within a bound of 300.
            scene.OnNavigatedTo(new GameNavigationArgs(true, TeleportType.None));
            Assert.True(EngineLoop.RunUntil(() => loaded.Count == 6, 300));

            Assert.Equal(new[] { "bag", "buffs", "quests", "equipment", "skills", "status" }, loaded);
            // IsExist confirms that the status storage holds data once loading is done.
            Assert.True(scope.Container.Resolve<StatusStorage>().IsExist());
            // Clearing the static scope and OnceOnScene.Instance keeps them from leaking into
            // later tests.
            typeof(MonoHelper).GetProperty(nameof(MonoHelper.Scope)).SetValue(null, null);
            OnceOnScene.Instance = null;
        }
    }
}
