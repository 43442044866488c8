// Stand-in for PurrNet's NetworkAnimator: sets Animator parameters and syncs them from the
// controlling side (the owner, or the server for an object without one) to the other processes
// that see the object. A controlling client's changes go to the server, which takes them and
// passes them on to the other observers; the server's go to all observers. The calls travel as
// RPCs (their first lines do what the weaver gives a game RPC); a side that is not the
// controller, or a process sharing the object, only sets its own animator. A player that comes to
// see the object later gets the bools and floats last set from the server.
using System;
using System.Collections.Generic;
using System.Reflection;
using PurrNet.Modules;
using UnityEngine;

namespace PurrNet
{
    public class NetworkAnimator : NetworkIdentity
    {
        private const byte BoolParameter = 0;
        private const byte FloatParameter = 1;
        private const byte Trigger = 2;
        private const byte ResetTriggerParameter = 3;
        private static readonly string[] s_KindNames = { "bool", "float", "trigger", "trigger reset" };

        [SerializeField] private Animator _animator;
        // The bools and floats last set here, by hash.
        [NonSerialized] private readonly Dictionary<int, (byte kind, float value)> _parameters = new Dictionary<int, (byte, float)>();

        private Animator animator
        {
            get
            {
                if (_animator == null)
                    _animator = GetComponent<Animator>();
                return _animator;
            }
        }

        public bool applyRootMotion
        {
            get => animator != null && animator.applyRootMotion;
            set
            {
                if (animator != null)
                    animator.applyRootMotion = value;
            }
        }

        public void SetBool(int hash, bool value) => Set(BoolParameter, hash, value ? 1f : 0f);

        public void SetFloat(int hash, float value) => Set(FloatParameter, hash, value);

        public void SetTrigger(int hash) => Set(Trigger, hash, 0f);

        public void ResetTrigger(int hash) => Set(ResetTriggerParameter, hash, 0f);

        private void Set(byte kind, int hash, float value)
        {
            Take(kind, hash, value);
            if (!isSpawned || !isController)
                return;
            if (isServer)
                SendObserversRpc(kind, hash, value);
            else
                SendServerRpc(kind, hash, value);
        }

        [ServerRpc]
        private void SendServerRpc(byte kind, int hash, float value, RPCInfo info = default)
        {
            if (!RpcWeaving.Route(this, MethodBase.GetCurrentMethod().MethodHandle, new object[] { kind, hash, value, info }))
                return;
            // A call from this process shares the animator, which has it already.
            if (info.manager != null)
                Take(kind, hash, value);
            SendObserversRpc(kind, hash, value);
        }

        [ObserversRpc(excludeSender: true)]
        private void SendObserversRpc(byte kind, int hash, float value, RPCInfo info = default)
        {
            if (!RpcWeaving.Route(this, MethodBase.GetCurrentMethod().MethodHandle, new object[] { kind, hash, value, info }))
                return;
            if (info.manager == null)
                return;
            Take(kind, hash, value);
            NetworkManager.Trace($"client: {gameObject.name} animator takes {s_KindNames[kind]} {hash}");
        }

        protected override void OnObserverAdded(PlayerID player)
        {
            if (!isServer || owner == player)
                return;
            foreach (var pair in new List<KeyValuePair<int, (byte kind, float value)>>(_parameters))
                SendTargetRpc(player, pair.Value.kind, pair.Key, pair.Value.value);
        }

        [TargetRpc]
        private void SendTargetRpc(PlayerID target, byte kind, int hash, float value, RPCInfo info = default)
        {
            if (!RpcWeaving.Route(this, MethodBase.GetCurrentMethod().MethodHandle, new object[] { target, kind, hash, value, info }))
                return;
            if (info.manager == null)
                return;
            Take(kind, hash, value);
            NetworkManager.Trace($"client: {gameObject.name} animator takes {s_KindNames[kind]} {hash}");
        }

        private void Take(byte kind, int hash, float value)
        {
            if (kind == BoolParameter || kind == FloatParameter)
                _parameters[hash] = (kind, value);
            if (animator == null)
                return;
            switch (kind)
            {
                case BoolParameter:
                    animator.SetBool(hash, value != 0f);
                    break;
                case FloatParameter:
                    animator.SetFloat(hash, value);
                    break;
                case Trigger:
                    animator.SetTrigger(hash);
                    break;
                case ResetTriggerParameter:
                    animator.ResetTrigger(hash);
                    break;
            }
        }
    }
}
