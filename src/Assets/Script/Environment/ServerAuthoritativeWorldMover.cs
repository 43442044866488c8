/*
 * Base class for objects whose movement is simulated only on the PurrNet server and replayed on
 * clients from position snapshots. On the server, FixedUpdate calls the subclass's
 * SimulateAuthoritativeMovement. On clients, ApplyAuthoritativeSnapshot feeds an Interpolated
 * buffer, and Update advances that buffer and moves the transform toward the result at a capped
 * speed. The first snapshot, and any snapshot farther away than the teleport distance, snaps the
 * position instead of blending it.
 */
using PurrNet;
using UnityEngine;

namespace Assets.Script.Environment
{
    public abstract class ServerAuthoritativeWorldMover : MonoBehaviour, IServerAuthoritativeWorldMover
    {
        [SerializeField, Min(1)] private int _syncId = 1;
        [SerializeField, Min(1f)] private float _clientPositionCatchUpSpeed = 30f;
        [SerializeField, Min(0.1f)] private float _clientTeleportDistance = 10f;
        [SerializeField, Range(2, 8)] private int _clientSnapshotBufferSize = 3;

        private Interpolated<Vector3> _clientPosition;
        private bool _hasClientSnapshot;

        public int PreferredSyncId => _syncId;
        public bool IsMovementActive => isActiveAndEnabled;
        public Vector3 AuthoritativePosition => transform.position;
        protected bool IsAuthoritativeServer => NetworkManager.main != null && NetworkManager.main.isServer;

        /// <summary>
        /// Throwing away the buffer means that after being enabled again, the next snapshot snaps
        /// instead of interpolating from old data.
        /// </summary>
        protected virtual void OnDisable()
        {
            _clientPosition = null;
            _hasClientSnapshot = false;
        }

        private void FixedUpdate()
        {
            // The isPlaying guard keeps subclasses marked ExecuteAlways from simulating in edit
            // mode.
            if (!Application.isPlaying || !IsAuthoritativeServer)
            {
                return;
            }

            SimulateAuthoritativeMovement(Time.fixedDeltaTime);
        }

        private void Update()
        {
            // Update does nothing on the server, and on a client it waits until the first snapshot
            // has created the buffer.
            if (!_hasClientSnapshot || IsAuthoritativeServer)
            {
                return;
            }

            var targetPosition = _clientPosition.Advance(Time.deltaTime);
            // MoveTowards limits each frame's step: at the default 30 units/s and 60 fps, the
            // transform moves at most 0.5 units per frame toward the interpolated target.
            transform.position = Vector3.MoveTowards(
                transform.position,
                targetPosition,
                _clientPositionCatchUpSpeed * Time.deltaTime);
        }

        public void ApplyAuthoritativeSnapshot(Vector3 position, float snapshotInterval)
        {
            // Snapshots are ignored on the server, and a non-positive interval would give the
            // interpolator no usable tick length.
            if (IsAuthoritativeServer || snapshotInterval <= 0f)
            {
                return;
            }

            if (!_hasClientSnapshot)
            {
                transform.position = position;
                _clientPosition = CreatePositionInterpolator(position, snapshotInterval);
                _hasClientSnapshot = true;
                return;
            }

            // tickDelta is refreshed on every snapshot so that playback follows the sender's
            // current interval.
            _clientPosition.tickDelta = snapshotInterval;
            // Compares squared lengths: with the default 10 the threshold is 100, so a jump of 12
            // units (144) teleports.
            if ((transform.position - position).sqrMagnitude >= _clientTeleportDistance * _clientTeleportDistance)
            {
                transform.position = position;
                _clientPosition.Teleport(position);
                return;
            }

            _clientPosition.Add(position);
        }

        private Interpolated<Vector3> CreatePositionInterpolator(Vector3 initialPosition, float snapshotInterval)
        {
            return new Interpolated<Vector3>(
                Vector3.LerpUnclamped,
                snapshotInterval,
                initialPosition,
                _clientSnapshotBufferSize,
                2);
        }

        protected abstract void SimulateAuthoritativeMovement(float deltaTime);
    }
}
