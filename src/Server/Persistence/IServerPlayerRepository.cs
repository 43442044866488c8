/*
 * The server's player store, asynchronous through UniTask: roster reads and changes keyed by
 * account id, per-hero state loads and saves (whole or in part), a save that covers both sides of
 * a trade, and play statistics. The cloud implementation reports failure through false, null or an
 * empty result rather than by throwing, and refuses ids that are not positive.
 */
using Cysharp.Threading.Tasks;
using Game.Slot.Enum;
using SaveData.DataStorage;

namespace Server.Persistence
{
    public interface IServerPlayerRepository
    {
        UniTask<bool> InitializeAsync();
        UniTask<ServerAccountData> LoadRosterAsync(long accountId);
        UniTask<ServerAccountData> CreateHeroAsync(long accountId, string heroName, ClassType classType);
        UniTask<ServerAccountData> SelectHeroAsync(long accountId, int heroId);
        UniTask<ServerAccountData> DeleteHeroAsync(long accountId, int heroId);
        UniTask<bool> SaveAccountAsync(ServerAccountData account);
        UniTask<bool> SavePremiumSubscriptionExpiryAsync(long accountId, long expiresAtUnixSeconds);
        UniTask<ServerHeroStateData> LoadHeroStateAsync(long accountId, int heroId);
        UniTask<ServerPlayerStatisticsData> LoadPlayerStatisticsAsync(long accountId, int heroId);
        UniTask<bool> SaveHeroStateAsync(ServerHeroStateData heroState);
        UniTask<bool> SavePlayerTradeAsync(ServerPlayerTradeSaveData trade);
        UniTask<bool> SaveHeroStatusAsync(long accountId, int heroId, PlayerStatusProgress status);
        UniTask<bool> SaveHeroCurrencyAsync(long accountId, int heroId, BagProgress bag);
        UniTask<bool> SaveHeroMetadataAsync(long accountId, int heroId, string heroName, ClassType classType);
        UniTask<bool> SavePlayerStatisticsAsync(ServerPlayerStatisticsFlushData statistics);
    }
}
