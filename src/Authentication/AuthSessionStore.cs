/*
 * Keeps this device's session token and one pending registration invite in PlayerPrefs. It also
 * holds an in-memory token that, once set, takes precedence over the stored one for the rest of
 * the process. The invite is stored as a code plus an expiry in Unix seconds, and a read that
 * finds it missing, unparsable or expired deletes it.
 */
using UnityEngine;

namespace Authentication
{
    /// <summary>
    /// Persists and clears the local account session and pending registration invite for this device.
    /// </summary>
    internal sealed class AuthSessionStore
    {
        private const string SESSION_TOKEN_KEY = "woh_auth_session_token";
        private const string PENDING_INVITE_CODE_KEY = "woh_auth_pending_invite_code";
        private const string PENDING_INVITE_EXPIRY_KEY = "woh_auth_pending_invite_expiry";
        /// <summary>
        /// Static, so it is shared by every instance. Clear resets it; Save does not touch it, so a
        /// process token still wins after a Save.
        /// </summary>
        private static string _processToken;

        public bool TryGetToken(out string token)
        {
            if (!string.IsNullOrWhiteSpace(_processToken))
            {
                token = _processToken;
                return true;
            }

            token = PlayerPrefs.GetString(SESSION_TOKEN_KEY, string.Empty);
            return !string.IsNullOrWhiteSpace(token);
        }

        public void UseProcessToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new System.ArgumentException("Process auth token cannot be empty.", nameof(token));
            }

            _processToken = token;
        }

        public void Save(string token)
        {
            PlayerPrefs.SetString(SESSION_TOKEN_KEY, token);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Drops both the process token and the stored one, so TryGetToken reports no token until
        /// one is saved or set again.
        /// </summary>
        public void Clear()
        {
            _processToken = null;
            PlayerPrefs.DeleteKey(SESSION_TOKEN_KEY);
            PlayerPrefs.Save();
        }

        public bool TryGetPendingInvite(out string inviteCode)
        {
            inviteCode = PlayerPrefs.GetString(PENDING_INVITE_CODE_KEY, string.Empty);
            string expiresValue = PlayerPrefs.GetString(PENDING_INVITE_EXPIRY_KEY, string.Empty);
            // An expiry at or before now counts as expired. An invite saved with expiry 1000 is
            // already gone when the clock reads 1000 seconds.
            if (string.IsNullOrWhiteSpace(inviteCode)
                || !long.TryParse(expiresValue, out long expiresAt)
                || System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= expiresAt)
            {
                ClearPendingInvite();
                inviteCode = string.Empty;
                return false;
            }

            return true;
        }

        public void SavePendingInvite(string inviteCode, string expiresAt)
        {
            // The server's date string is parsed before anything is written, so a bad value throws
            // and leaves the stored invite unchanged. The parsed offset is folded into the Unix
            // seconds.
            if (!System.DateTimeOffset.TryParse(expiresAt, out System.DateTimeOffset preparedRegistrationUntil))
            {
                throw new System.ArgumentException("Registration invite expiry is invalid.", nameof(expiresAt));
            }

            PlayerPrefs.SetString(PENDING_INVITE_CODE_KEY, inviteCode);
            PlayerPrefs.SetString(PENDING_INVITE_EXPIRY_KEY, preparedRegistrationUntil.ToUnixTimeSeconds().ToString());
            PlayerPrefs.Save();
        }

        public void ClearPendingInvite()
        {
            PlayerPrefs.DeleteKey(PENDING_INVITE_CODE_KEY);
            PlayerPrefs.DeleteKey(PENDING_INVITE_EXPIRY_KEY);
            PlayerPrefs.Save();
        }
    }
}
