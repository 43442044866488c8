// Stand-in for PurrNet's connection authentication (AuthenticationBehaviour, its request and
// response, DenialKind). When a client connects, the client's authenticator builds its payload;
// the payload travels packed (Packer<T>) to the server's authenticator, whose check accepts or
// denies it with a reason; a denied client hears why (OnDeniedByServer) and is disconnected.
using System;
using System.Threading.Tasks;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;

namespace PurrNet.Authentication
{
    /// <summary>Why a client was turned away.</summary>
    public enum DenialKind
    {
        /// <summary>The server's check denied the payload and gave a reason.</summary>
        Denied,
        /// <summary>The server refused without a verdict: no payload could be built or read, or the check failed.</summary>
        Rejected,
    }

    /// <summary>What the client sends: its payload and an optional cookie that names its session (same cookie, same player on reconnect).</summary>
    public class AuthenticationRequest<TPayload>
    {
        public AuthenticationRequest(TPayload payload)
        {
            this.payload = payload;
        }

        public TPayload payload { get; set; }

        public string cookie { get; set; }
    }

    /// <summary>The server's verdict on a payload.</summary>
    public class AuthenticationResponse<TDenial> where TDenial : struct
    {
        private AuthenticationResponse(bool success, TDenial? reason)
        {
            this.success = success;
            this.reason = reason;
        }

        public bool success { get; }

        /// <summary>Why the payload was denied (null when accepted).</summary>
        public TDenial? reason { get; }

        public static AuthenticationResponse<TDenial> Accept() => new AuthenticationResponse<TDenial>(true, null);

        public static AuthenticationResponse<TDenial> Deny(TDenial reason) => new AuthenticationResponse<TDenial>(false, reason);
    }

    /// <summary>The authenticator a NetworkManager runs for every connection (on the manager's object, or set on the manager).</summary>
    public abstract class AuthenticationBehaviour : MonoBehaviour
    {
        internal readonly struct ClientRequest
        {
            public readonly byte[] payload;
            public readonly string cookie;

            public ClientRequest(byte[] payload, string cookie)
            {
                this.payload = payload;
                this.cookie = cookie;
            }
        }

        internal readonly struct ServerVerdict
        {
            public readonly bool accepted;
            public readonly DenialKind kind;
            public readonly byte[] reason;

            public ServerVerdict(bool accepted, DenialKind kind, byte[] reason)
            {
                this.accepted = accepted;
                this.kind = kind;
                this.reason = reason;
            }
        }

        /// <summary>Client side: the packed payload and cookie to send.</summary>
        internal abstract Task<ClientRequest> BuildRequestAsync();

        /// <summary>Server side: the verdict on a packed payload from <paramref name="connection"/>.</summary>
        internal abstract Task<ServerVerdict> CheckAsync(Connection connection, byte[] payload);

        /// <summary>Client side: the server turned this client away.</summary>
        internal abstract void NotifyDenied(DenialKind kind, byte[] reason);

        /// <summary>Server side: the connection went away; forget what was kept for it.</summary>
        internal abstract void NotifyDisconnected(Connection connection);
    }

    /// <summary>
    /// An authenticator with a payload type and a denial-reason type. The project's subclass writes
    /// GetClientPayload (client), ValidateClientPayload (server), and may hear OnDeniedByServer
    /// (client) and UnAuthenticateClient (server).
    /// </summary>
    public abstract class AuthenticationBehaviour<TPayload, TDenial> : AuthenticationBehaviour where TDenial : struct
    {
        protected abstract Task<AuthenticationRequest<TPayload>> GetClientPayload();

        protected abstract Task<AuthenticationResponse<TDenial>> ValidateClientPayload(Connection connection, TPayload payload);

        protected virtual void OnDeniedByServer(DenialKind kind, TDenial? reason) { }

        protected virtual void UnAuthenticateClient(Connection connection) { }

        internal override async Task<ClientRequest> BuildRequestAsync()
        {
            var request = await GetClientPayload();
            if (request == null)
                return new ClientRequest(null, null);
            using var packer = BitPackerPool.Get();
            Packer<TPayload>.Write(packer, request.payload);
            return new ClientRequest(packer.ToArray(), request.cookie);
        }

        internal override async Task<ServerVerdict> CheckAsync(Connection connection, byte[] payload)
        {
            if (payload == null)
                return new ServerVerdict(false, DenialKind.Rejected, null);
            TPayload value = default;
            using (var reader = BitPackerPool.Get(payload))
                Packer<TPayload>.Read(reader, ref value);
            var response = await ValidateClientPayload(connection, value);
            if (response == null)
                return new ServerVerdict(false, DenialKind.Rejected, null);
            if (response.success)
                return new ServerVerdict(true, DenialKind.Denied, null);
            if (!response.reason.HasValue)
                return new ServerVerdict(false, DenialKind.Denied, null);
            using var packer = BitPackerPool.Get();
            Packer<TDenial>.Write(packer, response.reason.Value);
            return new ServerVerdict(false, DenialKind.Denied, packer.ToArray());
        }

        internal override void NotifyDenied(DenialKind kind, byte[] reason)
        {
            TDenial? decoded = null;
            if (reason != null)
            {
                try
                {
                    TDenial value = default;
                    using (var reader = BitPackerPool.Get(reason))
                        Packer<TDenial>.Read(reader, ref value);
                    decoded = value;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, this);
                }
            }
            Debug.LogWarning($"[PurrNet] The server turned this client away: {kind}{(decoded.HasValue ? " " + decoded.Value : "")}.", this);
            OnDeniedByServer(kind, decoded);
        }

        internal override void NotifyDisconnected(Connection connection) => UnAuthenticateClient(connection);
    }
}
