// Stand-in for the server-side spawn bookkeeping PurrNet keeps per scene (the object behind a
// NetworkIdentity's _serverHierarchy field): LocationInterestService calls its observer and
// despawn-packet methods by reflection to force an object out of one player's view.
namespace PurrNet.Modules
{
    public sealed class ServerHierarchy
    {
        private readonly NetworkManager _manager;

        internal ServerHierarchy(NetworkManager manager)
        {
            _manager = manager;
        }

        /// <summary>Stops the player observing the identity (OnObserverRemoved) without touching the blacklist.</summary>
        internal void ManualRemoveObserver(NetworkIdentity identity, PlayerID player)
        {
            if (identity != null)
                _manager.RemoveObserver(identity, player);
        }

        /// <summary>
        /// Sends the player the despawn of the identity: the player no longer has the object, so it
        /// stops observing it. (Every peer shares the object in one process; nothing is destroyed.)
        /// </summary>
        internal void SendDespawnPacket(PlayerID player, NetworkIdentity identity, bool isDestroy)
        {
            if (identity == null)
                return;
            foreach (var child in identity.GetComponentsInChildren<NetworkIdentity>(true))
                _manager.RemoveObserver(child, player);
        }
    }
}
