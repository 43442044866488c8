/*
 * Shows floating damage text above a target on every observer. On the server, SpawnDamage
 * broadcasts directly. On a client, it first routes the request through a server RPC, which then
 * broadcasts.
 */
using Misc;
using PurrNet;
using UnityEngine;
using UnityEngine.Scripting;

namespace Server
{
    [Preserve]
    public sealed class TextDamageSpawner : NetworkBehaviour
    {
        [SerializeField] private TextDamage _textDamage;

        public void SpawnDamage(Color color, string damage, Transform target)
        {
            if (target == null || _textDamage == null)
                return;

            if (isServer)
            {
                RpcSpawnDamage(color, damage, target.position);
                return;
            }

            SpawnDamageServerRpc(color, damage, target.position);
        }

        /// <summary>
        /// Ownership isn't required, so a client can request text for objects it doesn't own.
        /// </summary>
        [ServerRpc(requireOwnership: false)]
        private void SpawnDamageServerRpc(Color color, string damage, Vector3 targetPosition)
        {
            RpcSpawnDamage(color, damage, targetPosition);
        }

        [ObserversRpc]
        private void RpcSpawnDamage(Color color, string damage, Vector3 targetPosition)
        {
            // Only the target's position crosses the network, captured when SpawnDamage ran. The
            // text appears one unit above that point even if the target has moved since.
            TextDamage instance = UnityProxy.Instantiate(_textDamage, targetPosition + Vector3.up, Quaternion.identity);
            instance.SetDamage(damage, color);
        }
    }
}
