/*
 * Builds the client's dependency-injection container and registers its services as singletons:
 * authentication, error reporting, navigation, networking, the server-side player, party, trade,
 * chat and location services, save-data progress and storage pairs, quests, skill databases and
 * crafting. BuildWithWorldContent must be used to start the build, because Configure registers the
 * stored WorldContent and the quest and item factories read their prefabs from it. After the
 * container is built, a callback hands the NetworkManager to the world content and feeds the quest
 * catalog and item data to the static quest reward validation. The world content is disposed when
 * the scope is destroyed.
 */
using VContainer;
using VContainer.Unity;
using UnityEngine;
using Data;
using Navigation;
using PurrNet;
using NorroVel.VContainer;
using Server;
using UI.Party;
using Game.Core;
using Game.Chat;
using Server.Chat;
using Server.Config;
using Server.LocationInterest;
using Server.Persistence;
using Assets.Script.Server;
using Authentication;
using Client.Diagnostics;
using Game.Content;
using Game.Craft;
using Game.EventSystem;
using Game.Quest;
using Helpers;
using Menu;
using Player.Controller;
using Server.Party;
using Server.Trade;
using SaveData;
using SaveData.DataStorage;
using UI.Trade;

public class ClientLifetimeScope : GameLifetimeScope
{
    [SerializeField]
    private QuestManager questManagerPrefab;
    [SerializeField]
    private QuestDataSource questDataSourcePrefab;
    [SerializeField]
    private ItemData itemData;
    [SerializeField]
    private PlayerSkillData playerSkillData;
    [SerializeField]
    private DataSkill itemSkillData;
    [SerializeField]
    private EnemySupportSkillDatabase enemySupportSkillDatabase;
    [SerializeField]
    private SystemSkillDatabase systemSkillDatabase;
    [SerializeField]
    private NetworkManager _networkManager;
    [SerializeField]
    private string _windowsErrorReportingProjectId;
    /// <summary>
    /// Set only through BuildWithWorldContent; Configure and the build callback read it, so it has
    /// to be assigned before Build runs.
    /// </summary>
    private WorldContent _worldContent;

    public void BuildWithWorldContent(WorldContent content)
    {
        _worldContent = content;
        // Build invokes Configure, which is why the field is assigned first; building any other
        // way leaves it null when it is registered and dereferenced.
        Build();
    }

    protected override void Configure(IContainerBuilder builder)
    {
        base.Configure(builder);
        // AsImplementedInterfaces().AsSelf() makes one singleton instance resolvable both by its
        // concrete type and by each interface it implements; the same pattern is used throughout.
        builder.Register<AppData>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<AuthApiClient>(Lifetime.Singleton).AsSelf();
        builder.Register<AuthSessionStore>(Lifetime.Singleton).AsSelf();
        // Wraps the serialized project id so the error reporting service can receive it by
        // injection.
        builder.RegisterInstance(new ClientErrorReportingOptions(_windowsErrorReportingProjectId));
        // Entry points are also driven by VContainer's lifecycle hooks (initialize, tick and
        // similar) for whichever of those interfaces the type implements, not just resolved on
        // demand.
        builder.RegisterEntryPoint<ClientErrorReportingService>(Lifetime.Singleton);
        builder.Register<SupportTicketService>(Lifetime.Singleton).AsSelf();
        builder.Register<LocalNotificationManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<TransactionManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.RegisterEntryPoint<NavigationService>(Lifetime.Singleton).AsSelf();
        // The NetworkManager prefab is instantiated inside the container and marked
        // DontDestroyOnLoad so the connection survives scene loads.
        builder.RegisterComponentInNewPrefab(_networkManager, Lifetime.Singleton)
            .DontDestroyOnLoad().AsSelf();
        // Creates a fresh GameObject carrying this component instead of using a prefab.
        builder.RegisterComponentOnNewGameObject<ServerPlayerManager>(Lifetime.Singleton)
            .AsSelf();
        // The repository registration is delegated to a factory helper rather than spelled out
        // here.
        ServerPlayerRepositoryFactory.Register(builder);
        builder.Register<ServerPlayerStateService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<ServerPlayerRosterService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<ServerPlayerAdminService>(Lifetime.Singleton).AsSelf();
        builder.Register<ServerBagSnapshotService>(Lifetime.Singleton).AsSelf();
        builder.Register<ServerInventoryService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<ServerQuestService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<ServerProgressionService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<PartyService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<PartyRewardService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<PlayerTradeService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<PartyInvitationPresenter>(Lifetime.Singleton);
        builder.RegisterEntryPoint<PlayerTradePresenter>(Lifetime.Singleton);
        builder.Register<PlayerLocationRegistry>(Lifetime.Singleton).AsSelf();
        builder.Register<LocationEnemyRegistry>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<SpatialCellRegistry>(Lifetime.Singleton).AsSelf();
        builder.Register<LocationInterestService>(Lifetime.Singleton).AsSelf();
        builder.Register<ChatRecipientSelection>(Lifetime.Singleton)
            .As<IChatRecipientSelection>()
            .AsSelf();
        builder.Register<ServerChatSettings>(Lifetime.Singleton)
            .As<IServerChatSettings>()
            .AsSelf();
        builder.RegisterEntryPoint<ServerChatPlayerDirectory>(Lifetime.Singleton)
            .As<IChatPlayerDirectory>()
            .AsSelf();
        builder.RegisterEntryPoint<ServerChatService>(Lifetime.Singleton)
            .As<IServerChatService>()
            .AsSelf();
        builder.Register<LocalJsonServerBalanceConfig>(Lifetime.Singleton)
            .As<IServerBalanceConfig>()
            .AsSelf();
        builder.RegisterEntryPoint<ServerBalanceConfigBootstrapper>(Lifetime.Singleton).AsSelf();
        builder.RegisterComponentOnNewGameObject<InternetReachabilityController>(Lifetime.Singleton)
            .AsSelf();

        // Register essential services that persist across scene changes
        builder.Register<GameEventSystem>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();

        builder.Register<HeroProfileNetworkService>(Lifetime.Singleton)
            .As<IHeroProfileService>().AsSelf();

        // Register save data storages
        builder.Register<HeroProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<HeroStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();

        builder.Register<QuestProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<QuestStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<QuestNpcMarkerProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<QuestNpcMarkerStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();

        builder.Register<BuffProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<BuffStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();

        // Register other data storages
        builder.Register<BagProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<BagStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<SlotProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<EquipmentStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<ActionBarProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<ActionBarStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        // Both action-bar handlers are registered under the same interface with no concrete-type
        // alias, so they are reached through that interface and can be resolved together as a
        // collection.
        builder.Register<SkillActionBarEntryHandler>(Lifetime.Singleton).As<IActionBarEntryHandler>();
        builder.Register<ConsumableActionBarEntryHandler>(Lifetime.Singleton).As<IActionBarEntryHandler>();
        builder.Register<ActionBarEntryHandlerRegistry>(Lifetime.Singleton).AsSelf();
        
        builder.Register<PlayerStatusProgress>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
        builder.Register<StatusStorage>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();

        // Exposes the world content to the factories below, which resolve it to choose their
        // prefabs.
        builder.RegisterInstance(_worldContent);
        // Prefers the QuestDataSource on the world content's quest prefab and falls back to the
        // serialized questDataSourcePrefab only when no quest prefab is supplied.
        builder.Register<QuestCatalog>(resolver =>
        {
            var worldContent = resolver.Resolve<WorldContent>();
            var dataSourcePrefab = worldContent.QuestPrefab != null
                ? worldContent.QuestPrefab.GetComponent<QuestDataSource>()
                : questDataSourcePrefab;
            return new QuestCatalog(dataSourcePrefab.questSetting);
        }, Lifetime.Singleton);
        // Runs once the container is complete, so every registration it resolves is already
        // available; resolving ItemData here creates that singleton immediately rather than on
        // first use.
        builder.RegisterBuildCallback(resolver =>
        {
            _worldContent.ConfigureNetwork(resolver.Resolve<NetworkManager>());
            // Configures a static entry point on QuestRewardService, separate from its container
            // instance registered below, with the catalog and item data it validates against.
            QuestRewardService.ConfigureServerValidation(
                resolver.Resolve<QuestCatalog>(),
                resolver.Resolve<ItemData>());
        });
        builder.Register<QuestProgressService>(Lifetime.Singleton).AsSelf();
        builder.Register<QuestNpcContactResolver>(Lifetime.Singleton).AsSelf();
        builder.Register<QuestNpcMarkerService>(Lifetime.Singleton).AsSelf();
        builder.Register<QuestInventoryService>(Lifetime.Singleton).AsSelf();
        builder.Register<QuestRewardService>(Lifetime.Singleton).AsSelf();
        builder.RegisterEntryPoint<KeyboardSkillInputService>(Lifetime.Singleton).AsSelf();
        
        // Register prefab-backed components for cross-scene skill data
        builder.RegisterComponentInNewPrefab(questManagerPrefab, Lifetime.Singleton).AsSelf();
        // Same fallback rule as the quest catalog: the world content's item prefab wins when
        // present, otherwise the serialized itemData is used; resolver.Instantiate clones the
        // chosen prefab and injects into the copy.
        builder.Register<ItemData>(resolver =>
        {
            var worldContent = resolver.Resolve<WorldContent>();
            var itemPrefab = worldContent.ItemPrefab != null
                ? worldContent.ItemPrefab.GetComponent<ItemData>()
                : itemData;
            return resolver.Instantiate(itemPrefab);
        }, Lifetime.Singleton);
        
        builder.RegisterComponentInNewPrefab(playerSkillData, Lifetime.Singleton)
            .AsSelf();
        builder.RegisterComponentInNewPrefab(itemSkillData, Lifetime.Singleton)
            .AsSelf();
        builder.RegisterComponentInNewPrefab(enemySupportSkillDatabase, Lifetime.Singleton)
            .AsSelf();
        builder.RegisterComponentInNewPrefab(systemSkillDatabase, Lifetime.Singleton)
            .AsSelf();
        
        builder.Register<CraftingManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The null-conditional covers a scope that was destroyed without ever receiving world
        // content.
        _worldContent?.Dispose();
    }
}
