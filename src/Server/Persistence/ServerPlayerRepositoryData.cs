/*
 * Holds the data passed across IServerPlayerRepository, the starting state of a new hero, and the
 * container registration that serves the interface from a single CloudServerPlayerRepository.
 * ServerHeroStateFactory.CreateDefault initializes every part and then fills in missing vitals
 * from per-class numbers. The repository falls back on it for any part that was never saved. The
 * statistics and suspicious-event types compare field by field for PurrNet.
 */
using System.Collections.Generic;
using Game.Bag;
using Game.Slot.Enum;
using PurrNet.Packing;
using SaveData.DataStorage;

namespace Server.Persistence
{
    public static class ServerHeroStateFactory
    {
        private const int DefaultPlayerLevel = 1;
        /// <summary>
        /// Fallback vitals for classes without their own numbers and for ClassType.None.
        /// </summary>
        private const int FallbackHpMax = 80;
        private const int FallbackMpMax = 30;
        private const float FallbackExpMax = 25f;

        /// <summary>
        /// ClassType.None takes the fallback vitals and the None bag size.
        /// </summary>
        public static ServerHeroStateData CreateDefault(long accountId, int heroId)
        {
            return CreateDefault(accountId, heroId, ClassType.None);
        }

        public static ServerHeroStateData CreateDefault(long accountId, int heroId, ClassType classType)
        {
            var status = new PlayerStatusProgress();
            status.InitializeDefault();
            EnsureDefaultVitals(status, classType);

            var bag = new BagProgress();
            bag.InitializeDefault();

            // The bag is sized by class after default initialization.
            BagInventoryHelper.EnsureBagStorage(bag, BagInventoryHelper.GetBagSlotCount(classType));

            var equipment = new SlotProgress();
            equipment.InitializeDefault();

            var quest = new QuestProgress();
            quest.InitializeDefault();

            var buff = new BuffProgress();
            buff.InitializeDefault();

            var actionBar = new ActionBarProgress();
            actionBar.InitializeDefault();

            return new ServerHeroStateData(accountId, heroId, status, bag, equipment, quest, buff, actionBar);
        }

        /// <summary>
        /// The same repair with the fallback numbers.
        /// </summary>
        public static bool EnsureDefaultVitals(PlayerStatusProgress status)
        {
            return EnsureDefaultVitals(status, ClassType.None);
        }

        /// <summary>
        /// Fixes only zero or negative values and returns true if any changed. The maxima are set
        /// before current HP and MP are refilled from them, so an all-zero, living Mage status ends
        /// at level 1, HP 80/80, MP 150/150 and EXP max 25. A dead hero keeps its HP at zero, while
        /// MP is refilled either way.
        /// </summary>
        public static bool EnsureDefaultVitals(PlayerStatusProgress status, ClassType classType)
        {
            if (status == null)
                return false;

            ResolveClassDefaults(classType, out var defaultHpMax, out var defaultMpMax, out var defaultExpMax);

            var changed = false;

            if (status.playerLevel <= 0)
            {
                status.playerLevel = DefaultPlayerLevel;
                changed = true;
            }

            if (status.currentHpMax <= 0)
            {
                status.currentHpMax = defaultHpMax;
                changed = true;
            }

            if (status.currentMpMax <= 0)
            {
                status.currentMpMax = defaultMpMax;
                changed = true;
            }

            if (!status.isDead && status.currentHp <= 0)
            {
                status.currentHp = status.currentHpMax;
                changed = true;
            }

            if (status.currentMp <= 0)
            {
                status.currentMp = status.currentMpMax;
                changed = true;
            }

            if (status.currentExpMax <= 0f)
            {
                status.currentExpMax = defaultExpMax;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Only Archer (110 HP), Mage (150 MP) and Monk (72 HP) differ from the fallback of 80 HP
        /// and 30 MP; every class gets 25 EXP max.
        /// </summary>
        private static void ResolveClassDefaults(ClassType classType, out int hpMax, out int mpMax, out float expMax)
        {
            expMax = FallbackExpMax;

            switch (classType)
            {
                case ClassType.Archer:
                    hpMax = 110;
                    mpMax = FallbackMpMax;
                    return;
                case ClassType.Mage:
                    hpMax = FallbackHpMax;
                    mpMax = 150;
                    return;
                case ClassType.Monk:
                    hpMax = 72;
                    mpMax = FallbackMpMax;
                    return;
                case ClassType.Thief:
                    hpMax = FallbackHpMax;
                    mpMax = FallbackMpMax;
                    return;
                case ClassType.Swordman:
                    hpMax = FallbackHpMax;
                    mpMax = FallbackMpMax;
                    return;
                default:
                    hpMax = FallbackHpMax;
                    mpMax = FallbackMpMax;
                    return;
            }
        }
    }

    public static class ServerPlayerRepositoryFactory
    {
        public static void Register(VContainer.IContainerBuilder builder)
        {
            // Registered as a singleton, so every resolution shares one repository and its schema
            // flag.
            builder.Register<CloudServerPlayerRepository>(VContainer.Lifetime.Singleton)
                .As<IServerPlayerRepository>();
        }
    }

    /// <summary>
    /// A roster with its premium expiry, as returned after each roster change.
    /// </summary>
    public sealed class ServerAccountData
    {
        public ServerAccountData(long accountId, HeroProgress heroes, long premiumSubscriptionExpiresAtUnixSeconds = 0)
        {
            AccountId = accountId;
            Heroes = heroes;
            PremiumSubscriptionExpiresAtUnixSeconds = premiumSubscriptionExpiresAtUnixSeconds;
        }

        public long AccountId { get; }
        public HeroProgress Heroes { get; }
        /// <summary>
        /// 0 when the account has no premium row.
        /// </summary>
        public long PremiumSubscriptionExpiresAtUnixSeconds { get; }
    }

    /// <summary>
    /// One hero's full state; the repository writes its parts in one transaction and leaves the
    /// stored rows alone for a null Buff or ActionBar.
    /// </summary>
    public sealed class ServerHeroStateData
    {
        public ServerHeroStateData(
            long accountId,
            int heroId,
            PlayerStatusProgress status,
            BagProgress bag,
            SlotProgress equipment,
            QuestProgress quest,
            BuffProgress buff,
            ActionBarProgress actionBar)
        {
            AccountId = accountId;
            HeroId = heroId;
            Status = status;
            Bag = bag;
            Equipment = equipment;
            Quest = quest;
            Buff = buff;
            ActionBar = actionBar;
        }

        public long AccountId { get; }
        public int HeroId { get; }
        public PlayerStatusProgress Status { get; }
        public BagProgress Bag { get; }
        public SlotProgress Equipment { get; }
        public QuestProgress Quest { get; }
        public BuffProgress Buff { get; }
        public ActionBarProgress ActionBar { get; }
    }

    /// <summary>
    /// Two heroes' bags after a trade, saved together once both heroes' ownership has been checked.
    /// </summary>
    public sealed class ServerPlayerTradeSaveData
    {
        public ServerPlayerTradeSaveData(
            long firstAccountId,
            int firstHeroId,
            BagProgress firstBag,
            long secondAccountId,
            int secondHeroId,
            BagProgress secondBag)
        {
            FirstAccountId = firstAccountId;
            FirstHeroId = firstHeroId;
            FirstBag = firstBag;
            SecondAccountId = secondAccountId;
            SecondHeroId = secondHeroId;
            SecondBag = secondBag;
        }

        public long FirstAccountId { get; }
        public int FirstHeroId { get; }
        public BagProgress FirstBag { get; }
        public long SecondAccountId { get; }
        public int SecondHeroId { get; }
        public BagProgress SecondBag { get; }
    }

    public static class ServerPlayerRepositorySelector
    {
        public static ServerPlayerRepositoryKind Select()
        {
            return ServerPlayerRepositoryKind.Cloud;
        }
    }

    /// <summary>
    /// Each public field is a column of the statistics table, found by reflection. CREATE TABLE IF
    /// NOT EXISTS adds no columns to an existing table, so a new field also needs the table
    /// altered. On save, the values are deltas added to the stored ones.
    /// </summary>
    public sealed class ServerPlayerStatisticsData : IPurrEquatable<ServerPlayerStatisticsData>
    {
        public long PlayTimeSeconds;
        public int MobKills;
        public int PlayerKills;
        public int Deaths;
        public long ExpGained;

        public bool PurrEquals(ServerPlayerStatisticsData other)
        {
            return other.PlayTimeSeconds == PlayTimeSeconds && other.MobKills == MobKills && other.PlayerKills == PlayerKills && other.Deaths == Deaths && other.ExpGained == ExpGained;
        }
    }

    /// <summary>
    /// Operation and Reason are cut to 64 and 255 characters when stored; the stored row's hero and
    /// account come from the flush.
    /// </summary>
    public sealed class ServerSuspiciousEventData : IPurrEquatable<ServerSuspiciousEventData>
    {
        public int HeroId;
        public long AccountId;
        public string Operation;
        public string Reason;
        public int Count;

        public bool PurrEquals(ServerSuspiciousEventData other)
        {
            return other.HeroId == HeroId && other.AccountId == AccountId && other.Operation == Operation && other.Reason == Reason && other.Count == Count;
        }
    }

    /// <summary>
    /// One flush of statistics deltas and suspicious events for a hero; a null Statistics or event
    /// list skips that part of the save.
    /// </summary>
    public sealed class ServerPlayerStatisticsFlushData
    {
        public ServerPlayerStatisticsFlushData(
            long accountId,
            int heroId,
            ServerPlayerStatisticsData statistics,
            IReadOnlyList<ServerSuspiciousEventData> suspiciousEvents)
        {
            AccountId = accountId;
            HeroId = heroId;
            Statistics = statistics;
            SuspiciousEvents = suspiciousEvents;
        }

        public long AccountId { get; }
        public int HeroId { get; }
        public ServerPlayerStatisticsData Statistics { get; }
        public IReadOnlyList<ServerSuspiciousEventData> SuspiciousEvents { get; }
    }
}
