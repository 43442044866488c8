/*
 * Contract for a world object moved by server snapshots: it exposes a sync id, a movement flag and
 * a position, and it takes in snapshots together with their interval.
 */
using PurrNet;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace Assets.Script.Environment
{
    public interface IServerAuthoritativeWorldMover
    {
        int PreferredSyncId { get; }
        bool IsMovementActive { get; }
        Vector3 AuthoritativePosition { get; }

        void ApplyAuthoritativeSnapshot(Vector3 position, float snapshotInterval);
    }
}
