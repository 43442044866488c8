using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Authentication
{
    /// <summary>
    /// Calls the account web service: sessions, registration, password recovery, the hero roster
    /// and support tickets. Every failure is raised as AuthApiException.
    /// </summary>
    internal sealed class AuthApiClient
    {
        private const string AuthApiUrlEnv = "WOH_AUTH_API_URL";
        private const string DefaultAuthApiUrl = "https://content.example/auth/api/v1/";
        private const int REQUEST_TIMEOUT_SECONDS = 15;
        private readonly Uri _baseUri;

        /// <summary>
        /// The service address comes from WOH_AUTH_API_URL, falling back to the public address
        /// that also serves the content version.
        /// </summary>
        public AuthApiClient()
        {
            string baseUrl = Environment.GetEnvironmentVariable(AuthApiUrlEnv);
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = DefaultAuthApiUrl;
            }

            // Routes are relative, so the base must end with a slash to keep its last segment.
            if (!baseUrl.EndsWith("/", StringComparison.Ordinal))
            {
                baseUrl += "/";
            }

            _baseUri = new Uri(baseUrl, UriKind.Absolute);
        }

        /// <summary>
        /// Completes when the service accepts the session token; a rejected token throws with
        /// status 401.
        /// </summary>
        public async UniTask ValidateSessionAsync(string sessionToken)
        {
            await SendAsync(UnityWebRequest.kHttpVerbGET, "session", sessionToken, null);
        }

        public async UniTask LogoutAsync(string sessionToken)
        {
            await SendAsync(UnityWebRequest.kHttpVerbPOST, "session/logout", sessionToken, null);
        }

        public UniTask<AuthResult> LoginAsync(string recoveryCode, string password)
        {
            return SendAsync<AuthResult>(UnityWebRequest.kHttpVerbPOST, "login", null,
                new { recoveryCode, password });
        }

        /// <summary>
        /// Creates an account without an invite; the result carries the new recovery code.
        /// </summary>
        public UniTask<AuthResult> SignUpAsync(string password, string email)
        {
            return SendAsync<AuthResult>(UnityWebRequest.kHttpVerbPOST, "signup", null,
                new { password, email });
        }

        public UniTask<AuthResult> RegisterAsync(string inviteCode, string password, string email)
        {
            return SendAsync<AuthResult>(UnityWebRequest.kHttpVerbPOST, "register", null,
                new { inviteCode, password, email });
        }

        public UniTask<AuthResult> ConfirmPasswordResetAsync(string resetCode, string password)
        {
            return SendAsync<AuthResult>(UnityWebRequest.kHttpVerbPOST, "password-reset/confirm", null,
                new { resetCode, password });
        }

        public UniTask<RegistrationInviteResult> CreateRegistrationInviteAsync()
        {
            return SendAsync<RegistrationInviteResult>(UnityWebRequest.kHttpVerbPOST, "registration-invites", null, null);
        }

        public UniTask<PasswordResetRequestResult> RequestPasswordResetAsync(string email)
        {
            return SendAsync<PasswordResetRequestResult>(UnityWebRequest.kHttpVerbPOST, "password-reset/request", null,
                new { email });
        }

        public UniTask<PasswordResetRequestResult> RequestRecoveryCodeAsync(string email)
        {
            return SendAsync<PasswordResetRequestResult>(UnityWebRequest.kHttpVerbPOST, "recovery-code/request", null,
                new { email });
        }

        public UniTask<PasswordResetRequestResult> RequestGeneratedPasswordAsync(string email, string recoveryCode)
        {
            return SendAsync<PasswordResetRequestResult>(UnityWebRequest.kHttpVerbPOST, "generated-password/request", null,
                new { email, recoveryCode });
        }

        public UniTask<HeroRosterResult> LoadHeroesAsync(string sessionToken)
        {
            return SendAsync<HeroRosterResult>(UnityWebRequest.kHttpVerbGET, "heroes", sessionToken, null);
        }

        public UniTask<HeroRosterResult> CreateHeroAsync(string sessionToken, string name, int classType)
        {
            return SendAsync<HeroRosterResult>(UnityWebRequest.kHttpVerbPOST, "heroes", sessionToken,
                new { name, classType });
        }

        /// <summary>
        /// The hero token is the roster's accessToken for that hero.
        /// </summary>
        public UniTask<HeroRosterResult> SelectHeroAsync(string sessionToken, int heroId, string heroToken)
        {
            return SendAsync<HeroRosterResult>(UnityWebRequest.kHttpVerbPOST, $"heroes/{heroId}/select", sessionToken,
                new { heroToken });
        }

        public UniTask<HeroRosterResult> DeleteHeroAsync(string sessionToken, int heroId)
        {
            return SendAsync<HeroRosterResult>(UnityWebRequest.kHttpVerbDELETE, $"heroes/{heroId}", sessionToken, null);
        }

        public UniTask<HeroNameAvailabilityResult> CheckHeroNameAvailableAsync(string sessionToken, string name)
        {
            return SendAsync<HeroNameAvailabilityResult>(UnityWebRequest.kHttpVerbGET,
                "heroes/name-availability?name=" + Uri.EscapeDataString(name), sessionToken, null);
        }

        public UniTask<SupportTicketListResult> LoadSupportTicketsAsync(string sessionToken)
        {
            return SendAsync<SupportTicketListResult>(UnityWebRequest.kHttpVerbGET, "support/tickets", sessionToken, null);
        }

        public UniTask<SupportTicketResult> LoadSupportTicketAsync(string sessionToken, int ticketId)
        {
            return SendAsync<SupportTicketResult>(UnityWebRequest.kHttpVerbGET, $"support/tickets/{ticketId}", sessionToken, null);
        }

        /// <summary>
        /// The platform and client version are stored with the ticket for the operator.
        /// </summary>
        public UniTask<SupportTicketResult> CreateSupportTicketAsync(string sessionToken,
            string category,
            string subject,
            string message,
            string platform,
            string clientVersion)
        {
            return SendAsync<SupportTicketResult>(UnityWebRequest.kHttpVerbPOST, "support/tickets", sessionToken,
                new { category, subject, message, platform, clientVersion });
        }

        public UniTask<SupportTicketResult> ReplySupportTicketAsync(string sessionToken, int ticketId, string message)
        {
            return SendAsync<SupportTicketResult>(UnityWebRequest.kHttpVerbPOST, $"support/tickets/{ticketId}/messages", sessionToken,
                new { message });
        }

        private async UniTask<T> SendAsync<T>(string method, string route, string sessionToken, object body)
        {
            string response = await SendAsync(method, route, sessionToken, body);
            return JsonConvert.DeserializeObject<T>(response);
        }

        /// <summary>
        /// Sends one JSON request and returns the response body. A failed request throws
        /// AuthApiException with the HTTP status and body, or status 0 when no response arrived.
        /// </summary>
        private async UniTask<string> SendAsync(string method, string route, string sessionToken, object body)
        {
            using (var request = new UnityWebRequest(new Uri(_baseUri, route), method))
            {
                request.downloadHandler = new DownloadHandlerBuffer();
                request.timeout = REQUEST_TIMEOUT_SECONDS;
                if (body != null)
                {
                    request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
                    request.SetRequestHeader("Content-Type", "application/json");
                }

                // Session-bound routes send the token as a bearer credential; public routes send
                // none.
                if (!string.IsNullOrEmpty(sessionToken))
                {
                    request.SetRequestHeader("Authorization", "Bearer " + sessionToken);
                }

                try
                {
                    await request.SendWebRequest();
                }
                catch (UnityWebRequestException)
                {
                    throw new AuthApiException(request.responseCode, request.downloadHandler.text, request.error);
                }

                return request.downloadHandler.text;
            }
        }
    }

    internal sealed class AuthResult
    {
        public string SessionToken { get; set; }
        /// <summary>
        /// Returned when an account is created or its access is recovered; the player keeps it to
        /// sign in again.
        /// </summary>
        public string RecoveryCode { get; set; }
    }

    internal sealed class RegistrationInviteResult
    {
        public string InviteCode { get; set; }
        /// <summary>
        /// Kept as the server's date string; AuthSessionStore parses it when saving the invite.
        /// </summary>
        public string ExpiresAt { get; set; }
    }

    internal sealed class PasswordResetRequestResult
    {
        public bool Accepted { get; set; }
        /// <summary>
        /// Why a request was not accepted, e.g. "email_not_found" or "rate_limited".
        /// </summary>
        public string DeliveryStatus { get; set; }
        public int RetryAfterSeconds { get; set; }
    }

    /// <summary>
    /// The account's heroes after a roster call; Heroes is null when the call failed, with the
    /// reason in Error.
    /// </summary>
    internal sealed class HeroRosterResult
    {
        public SaveData.DataStorage.HeroProgress Heroes { get; set; }
        public string Error { get; set; }
    }

    internal sealed class HeroNameAvailabilityResult
    {
        public bool Available { get; set; }
    }

    /// <summary>
    /// Response shape for a ticket list; Tickets is left as deserialized and may be null if the
    /// field is absent.
    /// </summary>
    internal sealed class SupportTicketListResult
    {
        public SupportTicketSummary[] Tickets { get; set; }
    }

    internal sealed class SupportTicketResult
    {
        /// <summary>
        /// Holds one ticket with its message thread.
        /// </summary>
        public SupportTicketSummary Ticket { get; set; }
        public SupportTicketMessage[] Messages { get; set; }
    }

    internal sealed class SupportTicketSummary
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string Subject { get; set; }
        public string Status { get; set; }
        public string Platform { get; set; }
        public string ClientVersion { get; set; }
        /// <summary>
        /// Timestamps are kept as the server's strings and are not parsed here.
        /// </summary>
        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }
        public string LastMessageAt { get; set; }
        public string ClosedAt { get; set; }
    }

    internal sealed class SupportTicketMessage
    {
        public int Id { get; set; }
        public string AuthorType { get; set; }
        public string OperatorLabel { get; set; }
        public string Message { get; set; }
        public string CreatedAt { get; set; }
    }

}
