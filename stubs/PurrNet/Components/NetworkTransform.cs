// Stand-in for PurrNet's NetworkTransform: syncs a transform from its authority to the others. The
// authority is the owner when ownerAuth is set and the object has an owner, else the server; at
// each network tick a changed position and rotation go from the authority to the server and on to
// the remote players that have the object (a client in the same process shares the object).
// The side that does not control the object keeps the last state it received and places it every
// frame after the objects' updates, so nothing local moves it (no interpolation).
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
        [NonSerialized] private Vector3 _heldPosition;
        [NonSerialized] private Quaternion _heldRotation;
        [NonSerialized] private bool _hasHeld;

        /// <summary>The owner (not the server) moves the object.</summary>
        public bool ownerAuth => _ownerAuth;

        /// <summary>The last position received from the authority (the transform's own before any).</summary>
        public Vector3 latestReadPosition => _hasHeld ? _heldPosition : transform.position;

        /// <summary>The last rotation received from the authority (the transform's own before any).</summary>
        public Quaternion latestReadRotation => _hasHeld ? _heldRotation : transform.rotation;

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
            _heldPosition = position;
            _heldRotation = rotation;
            _hasHeld = true;
        }

        internal bool ServerHasAuthority => !_ownerAuth || !owner.HasValue;

        /// <summary>
        /// This process's copy is the one that moves the object: on the server, one it has authority
        /// over or whose owner's client shares its process; on a remote client, the one it owns.
        /// </summary>
        internal bool ControlledHere
        {
            get
            {
                var manager = _manager;
                if (manager == null)
                    return true;
                if (manager.isServer)
                    return ServerHasAuthority || !manager.IsRemotePlayer(owner.Value);
                return !ServerHasAuthority && owner.Value == manager.localPlayer;
            }
        }

        /// <summary>On the side that does not control the object: places the last state received.</summary>
        internal void PlaceHeld()
        {
            if (_hasHeld && !ControlledHere)
                transform.SetPositionAndRotation(_heldPosition, _heldRotation);
        }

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

        /// <summary>Places a state received from the authority and keeps it.</summary>
        internal void Apply(Vector3 position, Quaternion rotation)
        {
            ClearInterpolation(position, rotation);
            _hasSent = true;
            _sentPosition = position;
            _sentRotation = rotation;
        }
    }
}
