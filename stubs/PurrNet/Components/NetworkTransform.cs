// Stand-in for PurrNet's NetworkTransform: syncs a transform from its authority to the others. The
// authority is the owner when ownerAuth is set and the object has an owner, else the server; at
// each network tick a changed position and rotation go from the authority to the server and on to
// the remote players that have the object (a client in the same process shares the object).
// Received states are placed at once (no interpolation).
using System;
using UnityEngine;

namespace PurrNet
{
    public class NetworkTransform : NetworkIdentity
    {
        [SerializeField] private bool _ownerAuth = true;
        [NonSerialized] private int _ignoreParentChanges;
        [NonSerialized] private Vector3 _sentPosition;
        [NonSerialized] private Quaternion _sentRotation;
        [NonSerialized] private bool _hasSent;

        /// <summary>The owner (not the server) moves the object.</summary>
        public bool ownerAuth => _ownerAuth;

        /// <summary>The last position received from the authority (the transform's own, as it is placed on receipt).</summary>
        public Vector3 latestReadPosition => transform.position;

        /// <summary>The last rotation received from the authority (the transform's own).</summary>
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

        internal bool ServerHasAuthority => !_ownerAuth || !owner.HasValue;

        /// <summary>True when the transform moved since the state last sent (which it now is).</summary>
        internal bool TakeChanged()
        {
            var position = transform.position;
            var rotation = transform.rotation;
            if (_hasSent && position == _sentPosition && rotation == _sentRotation)
                return false;
            _hasSent = true;
            _sentPosition = position;
            _sentRotation = rotation;
            return true;
        }

        /// <summary>Places a state received from the authority.</summary>
        internal void Apply(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
            _hasSent = true;
            _sentPosition = position;
            _sentRotation = rotation;
        }
    }
}
