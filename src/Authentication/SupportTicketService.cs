using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Authentication
{
    /// <summary>
    /// Sends the player's support tickets and replies through the auth API under the stored
    /// account session.
    /// </summary>
    internal sealed class SupportTicketService
    {
        private readonly AuthApiClient _client;
        private readonly AuthSessionStore _store;

        public SupportTicketService(AuthApiClient client, AuthSessionStore store)
        {
            _client = client;
            _store = store;
        }

        public async UniTask<SupportTicketListResult> LoadTicketsAsync()
        {
            return await _client.LoadSupportTicketsAsync(GetSessionToken());
        }

        public async UniTask<SupportTicketResult> LoadTicketAsync(int ticketId)
        {
            return await _client.LoadSupportTicketAsync(GetSessionToken(), ticketId);
        }

        /// <summary>
        /// The ticket is tagged with this device's platform and client version.
        /// </summary>
        public async UniTask<SupportTicketResult> CreateTicketAsync(string category, string subject, string message)
        {
            return await _client.CreateSupportTicketAsync(GetSessionToken(),
                category,
                subject,
                message,
                Application.platform.ToString(),
                Application.version);
        }

        public async UniTask<SupportTicketResult> ReplyAsync(int ticketId, string message)
        {
            return await _client.ReplySupportTicketAsync(GetSessionToken(), ticketId, message);
        }

        /// <summary>
        /// Without a stored session the request is refused here as the API would refuse it, with
        /// status 401.
        /// </summary>
        private string GetSessionToken()
        {
            if (!_store.TryGetToken(out string sessionToken))
            {
                throw new AuthApiException(401, "unauthorized");
            }

            return sessionToken;
        }
    }
}
