using PurrNet;
using Game.Chat;

namespace Server.Chat
{
    /// <summary>
    ///     Authoritative live-player index used by chat targeting.
    /// </summary>
    public interface IChatPlayerDirectory
    {
        /// <summary>
        /// Register and Unregister take a hero identity, while Remove drops a player by network id.
        /// </summary>
        void Register(HeroIdentity identity);
        void Unregister(HeroIdentity identity);
        /// <summary>
        /// False when the name matches no player or more than one, so only a unique match resolves.
        /// </summary>
        bool TryResolveUnique(string normalizedName, out ChatPlayerRecord player);
        void Remove(PlayerID player);
    }
}
