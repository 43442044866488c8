/*
 * Forwards hero roster operations for an account (load, create, select, delete, premium expiry) to
 * an injected repository, and publishes the instance through static Current once the container
 * initializes it. Selection reloads the roster and checks the hero's id and access token before
 * asking the repository to select it.
 */
using Cysharp.Threading.Tasks;
using Game.Slot.Enum;
using Server.Diagnostics;
using Server.Persistence;
using VContainer.Unity;

namespace Server
{
    public sealed class ServerPlayerRosterService : IInitializable, System.IDisposable
    {
        private readonly IServerPlayerRepository _repository;
        public static ServerPlayerRosterService Current { get; private set; }

        public ServerPlayerRosterService(IServerPlayerRepository repository)
        {
            _repository = repository;
        }

        public void Initialize()
        {
            // Current stays null until this runs, so static callers must not use it earlier.
            Current = this;
            ServerAuthorityLog.Info(default, 0, "roster.service.initialize", "result=created");
        }

        public void Dispose()
        {
            // Clears only while this instance still holds Current, so disposing a replaced
            // instance leaves the newer one published.
            if (ReferenceEquals(Current, this))
                Current = null;
        }

        public UniTask<ServerAccountData> LoadAsync(long accountId)
        {
            return _repository.LoadRosterAsync(accountId);
        }

        public UniTask<bool> SavePremiumSubscriptionExpiryAsync(long accountId, long expiresAtUnixSeconds)
        {
            return _repository.SavePremiumSubscriptionExpiryAsync(accountId, expiresAtUnixSeconds);
        }

        public UniTask<ServerAccountData> CreateAsync(long accountId, string heroName, ClassType classType)
        {
            return _repository.CreateHeroAsync(accountId, heroName, classType);
        }

        public async UniTask<ServerAccountData> SelectAsync(long accountId, int heroId, string token)
        {
            var roster = await _repository.LoadRosterAsync(accountId);
            // Both id and token must match and null entries are skipped; any mismatch returns null
            // without calling SelectHeroAsync.
            var hero = roster.Heroes.Heroes.Find(h => h != null && h.id == heroId && h.accessToken == token);
            if (hero == null)
                return null;

            return await _repository.SelectHeroAsync(accountId, heroId);
        }

        public UniTask<ServerAccountData> DeleteAsync(long accountId, int heroId)
        {
            return _repository.DeleteHeroAsync(accountId, heroId);
        }
    }
}
