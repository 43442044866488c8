/*
 * Streams server-authoritative positions of registered world movers to clients. Each mover is
 * keyed by an int that packs its location type above a 16-bit sync id. On the server, OnTick sends
 * a batch of ids and positions every _syncEveryTicks ticks over an unreliable channel. A client
 * applies only ids found in its own table, so its registrations must yield the same keys as the
 * server's. Register and Unregister keep the snapshot arrays sized to the table.
 */
using Assets.Script.Environment;
using Game.Locations;
using PurrNet;
using PurrNet.Transports;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace Server
{
    [Preserve]
    public sealed class TornadoPositionSync : NetworkBehaviour, ITick
    {
        [SerializeField] [Min(1)] private int _syncEveryTicks = 2;
        [SerializeField] [Min(1)] private int _maxRegisteredTornadoes = 32;

        /// <summary>
        /// Fallback ids start at 32768, the upper half of the 16-bit id range that BuildSyncKey
        /// keeps.
        /// </summary>
        private const int AUTO_SYNC_ID_START = 1 << 15;

        private readonly Dictionary<int, ServerAuthoritativeWorldMover> _moversById = new Dictionary<int, ServerAuthoritativeWorldMover>();
        private int _ticksUntilSync;
        /// <summary>
        /// Send buffers are reused between ticks. When inactive movers are skipped, slots past the
        /// filled count keep older data, which is why the count travels with the arrays.
        /// </summary>
        private int[] _snapshotIds = System.Array.Empty<int>();
        private Vector3[] _snapshotPositions = System.Array.Empty<Vector3>();

        public void Register(ServerAuthoritativeWorldMover mover, LocationsType locationType, int registrationIndex)
        {
            if (mover == null || locationType == LocationsType.None || registrationIndex < 0)
                return;

            // A mover already present under any key is ignored, so one mover never holds two keys.
            foreach (KeyValuePair<int, ServerAuthoritativeWorldMover> pair in _moversById)
            {
                if (pair.Value == mover)
                    return;
            }

            if (_moversById.Count >= _maxRegisteredTornadoes)
            {
                Debug.LogError($"[TornadoPositionSync] World mover limit reached: {_maxRegisteredTornadoes}.", mover);
                return;
            }

            int syncKey = BuildAvailableSyncKey(mover, locationType, registrationIndex);
            _moversById[syncKey] = mover;
            ResizeSnapshotBuffers();
        }

        public void Unregister(ServerAuthoritativeWorldMover mover)
        {
            if (mover == null)
                return;

            int syncKeyToRemove = -1;
            foreach (KeyValuePair<int, ServerAuthoritativeWorldMover> pair in _moversById)
            {
                if (pair.Value != mover)
                    continue;

                syncKeyToRemove = pair.Key;
                break;
            }

            if (syncKeyToRemove >= 0)
            {
                _moversById.Remove(syncKeyToRemove);
                ResizeSnapshotBuffers();
            }
        }

        public void OnTick(float delta)
        {
            if (!isServer || _moversById.Count == 0)
                return;

            // The counter is decremented on every tick, and the batch is sent only when it was
            // zero. Traced with _syncEveryTicks = 2: the counter starts at 0, so the first tick
            // sends and the counter resets to 1. The next tick drops it to 0 and returns. The tick
            // after sends again, giving one send every second tick.
            if (_ticksUntilSync-- > 0)
                return;

            _ticksUntilSync = _syncEveryTicks - 1;

            int count = 0;
            foreach (KeyValuePair<int, ServerAuthoritativeWorldMover> pair in _moversById)
            {
                ServerAuthoritativeWorldMover mover = pair.Value;
                if (mover == null || !mover.IsMovementActive)
                    continue;

                _snapshotIds[count] = pair.Key;
                _snapshotPositions[count] = mover.AuthoritativePosition;
                count++;
            }

            // Clients receive the time between snapshots, such as a 0.02 s delta times 2 = 0.04 s.
            if (count > 0)
                SyncPositionsObserversRpc(_snapshotIds, _snapshotPositions, count, delta * _syncEveryTicks);
        }

        [ObserversRpc(Channel.Unreliable)]
        private void SyncPositionsObserversRpc(int[] syncIds, Vector3[] positions, int count, float snapshotInterval)
        {
            // The server already holds the authoritative positions, so only clients apply them.
            // The count is clamped to both array lengths and to the registration limit before
            // indexing.
            if (isServer || syncIds == null || positions == null || count <= 0)
                return;

            int safeCount = Mathf.Min(count, syncIds.Length);
            safeCount = Mathf.Min(safeCount, positions.Length);
            safeCount = Mathf.Min(safeCount, _maxRegisteredTornadoes);

            for (int i = 0; i < safeCount; i++)
            {
                if (_moversById.TryGetValue(syncIds[i], out ServerAuthoritativeWorldMover mover) && mover != null)
                    mover.ApplyAuthoritativeSnapshot(positions[i], snapshotInterval);
            }
        }

        private int BuildAvailableSyncKey(ServerAuthoritativeWorldMover mover, LocationsType locationType, int registrationIndex)
        {
            // The mover's preferred id is used when its key is free. Otherwise ids count up from
            // 32768 plus registrationIndex until a free key turns up, searching no higher than
            // 0xFFFF.
            int preferredKey = BuildSyncKey(locationType, mover.PreferredSyncId);
            if (!_moversById.ContainsKey(preferredKey))
                return preferredKey;

            int syncId = AUTO_SYNC_ID_START + registrationIndex;
            int key = BuildSyncKey(locationType, syncId);
            while (_moversById.ContainsKey(key) && syncId < 0xFFFF)
            {
                syncId++;
                key = BuildSyncKey(locationType, syncId);
            }

            return key;
        }

        private void ResizeSnapshotBuffers()
        {
            // Arrays are reallocated only when the table size changes; their contents are refilled
            // from the table on every send.
            if (_snapshotIds.Length == _moversById.Count)
                return;

            _snapshotIds = new int[_moversById.Count];
            _snapshotPositions = new Vector3[_moversById.Count];
        }

        private static int BuildSyncKey(LocationsType locationType, int tornadoSyncId)
        {
            // For example, location type 3 with id 5 gives 3 * 65536 + 5 = 196613. Equal ids in
            // different locations therefore map to different keys.
            return ((int)locationType << 16) | (tornadoSyncId & 0xFFFF);
        }
    }
}
