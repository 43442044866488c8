// Stand-in for PurrNet's NetworkTransform: syncs a transform from its authority to the others. In
// one process every peer shares the object, so there is nothing to send: the latest "read" state
// is the transform's own, and clearing interpolation just places it.
using System;
using UnityEngine;

namespace PurrNet
{
    public class NetworkTransform : NetworkIdentity
    {
        [SerializeField] private bool _ownerAuth = true;
        [NonSerialized] private int _ignoreParentChanges;

        /// <summary>The owner (not the server) moves the object.</summary>
        public bool ownerAuth => _ownerAuth;

        /// <summary>The last position received from the authority: the shared transform's.</summary>
        public Vector3 latestReadPosition => transform.position;

        /// <summary>The last rotation received from the authority: the shared transform's.</summary>
        public Quaternion latestReadRotation => transform.rotation;

        /// <summary>Reparentings between the two calls are not synced.</summary>
        public void StartIgnoringParentChanges() => _ignoreParentChanges++;

        public void StopIgnoringParentChanges()
        {
            if (_ignoreParentChanges > 0)
                _ignoreParentChanges--;
        }

        /// <summary>Drops any interpolation in progress and places the object at once.</summary>
        public void ClearInterpolation(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
        }
    }
}
