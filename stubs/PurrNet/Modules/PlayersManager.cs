// Stand-in for PurrNet's player module: the players a NetworkManager knows, their join and leave
// events (raised with asServer=true by the server and asServer=false on each client), kicking, and
// the player ↔ connection map. The NetworkManager drives it as clients connect and leave.
using System;
using System.Collections.Generic;
using PurrNet.Transports;
using UnityEngine;

namespace PurrNet.Modules
{
    public delegate void OnPlayerJoinedEvent(PlayerID player, bool isReconnect, bool asServer);

    public delegate void OnPlayerLeftEvent(PlayerID player, bool asServer);

    public sealed class PlayersManager : NetworkModule
    {
        private readonly NetworkManager _manager;
        private readonly List<PlayerID> _players = new List<PlayerID>();

        internal PlayersManager(NetworkManager manager) : base(manager)
        {
            _manager = manager;
        }

        /// <summary>Before a player joins (not yet in <see cref="players"/>).</summary>
        public event OnPlayerJoinedEvent onPrePlayerJoined;

        /// <summary>After a player joined.</summary>
        public event OnPlayerJoinedEvent onPlayerJoined;

        /// <summary>Before a player leaves (still in <see cref="players"/>).</summary>
        public event OnPlayerLeftEvent onPrePlayerLeft;

        /// <summary>After a player left.</summary>
        public event OnPlayerLeftEvent onPlayerLeft;

        /// <summary>The joined players, in joining order (on a client, the ones it has heard of).</summary>
        public IReadOnlyList<PlayerID> players => _players;

        public bool IsPlayerConnected(PlayerID player) => _players.Contains(player);

        /// <summary>A connected (joined) player; the server is not one.</summary>
        public bool IsValidPlayer(PlayerID player) => player != default && !player.isServer && _players.Contains(player);

        /// <summary>On the server: disconnects the player's client (its leave events follow at once).</summary>
        public void KickPlayer(PlayerID player)
        {
            if (!_manager.isServer)
            {
                Debug.LogWarning($"[PurrNet] KickPlayer({player}) needs a running server.");
                return;
            }
            _manager.KickPlayerInternal(player);
        }

        /// <summary>On the server: the transport connection the player came in on.</summary>
        public bool TryGetConnection(PlayerID player, out Connection connection) => _manager.TryGetConnection(player, out connection);

        // ---- driven by the manager ---------------------------------------------------------

        internal void Add(PlayerID player)
        {
            if (!_players.Contains(player))
                _players.Add(player);
        }

        internal bool Remove(PlayerID player) => _players.Remove(player);

        internal void Clear() => _players.Clear();

        internal void RaisePreJoined(PlayerID player, bool isReconnect, bool asServer) =>
            Raise(onPrePlayerJoined, h => h(player, isReconnect, asServer));

        internal void RaiseJoined(PlayerID player, bool isReconnect, bool asServer) =>
            Raise(onPlayerJoined, h => h(player, isReconnect, asServer));

        internal void RaisePreLeft(PlayerID player, bool asServer) =>
            Raise(onPrePlayerLeft, h => h(player, asServer));

        internal void RaiseLeft(PlayerID player, bool asServer) =>
            Raise(onPlayerLeft, h => h(player, asServer));

        internal static void Raise<T>(T handlers, Action<T> invoke) where T : Delegate
        {
            if (handlers == null)
                return;
            foreach (var handler in handlers.GetInvocationList())
            {
                try
                {
                    invoke((T)handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
