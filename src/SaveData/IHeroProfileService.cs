/*
 * Asynchronous hero roster operations, from loading and name checks to create, select, delete and
 * server sync, each reporting success as a bool beside a LastErrorMessage property.
 */
using Cysharp.Threading.Tasks;
using Game.Slot.Enum;

namespace SaveData
{
    public interface IHeroProfileService
    {
        string LastErrorMessage { get; }

        UniTask<bool> LoadRosterAsync();
        UniTask<bool> IsHeroNameAvailableAsync(string heroName);
        UniTask<bool> CreateHeroAsync(string heroName, ClassType classType);
        UniTask<bool> SelectHeroAsync(int heroId, string heroToken);
        UniTask<bool> DeleteHeroAsync(int heroId);
        UniTask<bool> SyncLocalHeroesToServerAsync();
    }
}
