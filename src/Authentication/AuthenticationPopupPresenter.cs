/*
 * Runs the mandatory sign-in overlay. It can restore a stored session, or open the popup view,
 * wire its submit callbacks and return a task that finishes once CompleteAuthentication closes the
 * view. Each callback validates input locally and checks reachability, then starts a
 * fire-and-forget request. These requests share one submitting flag, so a further submit is
 * ignored while a request runs. A successful login or registration saves the session token through
 * AuthSessionStore. Failures are logged and shown in the view and a message popup. Recovery-code
 * and generated-password email requests each keep their own client-side cooldown.
 */
using System;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using NorroVel.Localizations;
using NorroVel.Windows;

namespace Authentication
{
    /// <summary>
    /// Coordinates account authentication between the visual overlay and API.
    /// </summary>
    internal sealed class AuthenticationPopupPresenter
    {
        private readonly WindowsManager _windowsManager;
        private readonly AuthApiClient _client;
        private readonly AuthSessionStore _store;
        /// <summary>
        /// Created once, on the first WaitForAuthenticationAsync call, and never reset here. Later
        /// calls return the same task, even after it has finished.
        /// </summary>
        private UniTaskCompletionSource _completionSource;
        private AuthenticationPopupView _view;
        /// <summary>
        /// One guard shared by every request handler. SetSubmitting keeps it and the view's
        /// controls in step.
        /// </summary>
        private bool _isSubmitting;
        /// <summary>
        /// The invite shown in the create panel, taken from the store or from a fresh server
        /// invite. It is cleared after a successful registration.
        /// </summary>
        private string _pendingInviteCode;
        /// <summary>
        /// Deadlines in Time.realtimeSinceStartup seconds. The initial zero means no cooldown until
        /// a request is accepted.
        /// </summary>
        private float _recoveryCodeCooldownEndsAt;
        private float _generatedPasswordCooldownEndsAt;
        /// <summary>
        /// Checked only after IsEmail's length and dot rules pass. It requires at least one dot in
        /// the domain, and each domain label must be 1 to 63 letters, digits or hyphens that
        /// neither starts nor ends with a hyphen.
        /// </summary>
        private const string EMAIL_PATTERN = @"^[A-Za-z0-9.!#$%&'*+/=?^_`{|}~-]+@[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?(?:\.[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?)+$";
        /// <summary>
        /// Matches WOH- followed by three hyphen-separated groups of eight uppercase letters or
        /// digits. The match is case-sensitive, so lowercase letters fail.
        /// </summary>
        private const string RECOVERY_CODE_PATTERN = @"^WOH-[A-Z0-9]{8}-[A-Z0-9]{8}-[A-Z0-9]{8}$";
        /// <summary>
        /// Applied per delivery type. An accepted recovery-code request does not block a
        /// generated-password request, and the reverse holds too.
        /// </summary>
        private const float EMAIL_DELIVERY_COOLDOWN_SECONDS = 60f;

        public AuthenticationPopupPresenter(WindowsManager windowsManager,
            AuthApiClient client,
            AuthSessionStore store)
        {
            _windowsManager = windowsManager;
            _client = client;
            _store = store;
        }

        /// <summary>
        /// Validates the persisted local login session. A validation rejected by the server clears
        /// the session; any failure allows the caller to show the authorization popup normally.
        /// </summary>
        public async UniTask<bool> TryRestoreSessionAsync()
        {
            // With no process or stored token there is nothing to validate, so the caller must
            // show the popup.
            if (!_store.TryGetToken(out string sessionToken))
            {
                return false;
            }

            try
            {
                await _client.ValidateSessionAsync(sessionToken);
                return true;
            }
            catch (AuthApiException exception) when (exception.StatusCode >= 400
                && exception.StatusCode < 500
                && exception.StatusCode != 429)
            {
                // Only a 4xx other than 429 means the server rejected the token, so only those
                // erase it. A 429 is rate limiting and says nothing about the token's validity.
                _store.Clear();
                return false;
            }
            catch (Exception exception)
            {
                // Transport failures and transient server errors keep the stored token.
                UnityEngine.Debug.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// Opens the mandatory overlay without destroying already loaded game objects behind it.
        /// </summary>
        public UniTask WaitForAuthenticationAsync()
        {
            // Repeated calls share one task and never open a second view.
            if (_completionSource != null)
            {
                return _completionSource.Task;
            }

            _completionSource = new UniTaskCompletionSource();
            // The view reference is kept because every handler below reports errors and progress
            // through it.
            _view = _windowsManager.Open<AuthenticationPopupView>(view =>
            {
                view.SetSubmitHandlers(Login,
                    BeginRegistration,
                    CreateAccount,
                    RequestRecoveryCode,
                    RequestGeneratedPassword,
                    CompleteAuthentication);
            });
            return _completionSource.Task;
        }

        /// <summary>
        /// One field serves three purposes, chosen by its content. An email requests a reset code,
        /// a value starting WOH-RESET- (any case) confirms a reset with the new password, and
        /// anything else is sent as a recovery code for login. The email test runs before the
        /// password check, so a reset request needs no password.
        /// </summary>
        private void Login(string inviteCode, string password)
        {
            if (_isSubmitting)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(inviteCode))
            {
                _view.ShowError(LockitKey.auth_error_recovery_code_required.Translate());
                return;
            }

            if (IsEmail(inviteCode))
            {
                if (!HasInternetConnection())
                {
                    ShowAuthenticationError(LockitKey.auth_error_authorization_unreachable);
                    return;
                }

                // The password argument is ignored on this path; only the email is sent.
                RequestPasswordResetAsync(inviteCode).Forget();
                return;
            }

            if (!IsValidPassword(password))
            {
                _view.ShowError(LockitKey.auth_error_password_min_length.Translate());
                return;
            }

            if (inviteCode.StartsWith("WOH-RESET-", StringComparison.OrdinalIgnoreCase))
            {
                if (!HasInternetConnection())
                {
                    ShowAuthenticationError(LockitKey.auth_error_authorization_unreachable);
                    return;
                }

                ConfirmPasswordResetAsync(inviteCode, password).Forget();
                return;
            }

            if (!HasInternetConnection())
            {
                ShowAuthenticationError(LockitKey.auth_error_authorization_unreachable);
                return;
            }

            LoginAsync(inviteCode, password).Forget();
        }

        /// <summary>
        /// Checks run in this order: password length, confirmation match, email format, pending
        /// invite, reachability. Only the first failing check is reported. The email is trimmed
        /// before sending; the passwords are not.
        /// </summary>
        private void CreateAccount(string email, string password, string confirmationPassword)
        {
            if (_isSubmitting)
            {
                return;
            }

            if (!IsValidPassword(password))
            {
                _view.ShowCreateError(LockitKey.auth_error_password_min_length.Translate());
                return;
            }

            if (!string.Equals(password, confirmationPassword, StringComparison.Ordinal))
            {
                _view.ShowCreateError(LockitKey.auth_error_passwords_not_match.Translate());
                return;
            }

            if (!IsEmail(email))
            {
                _view.ShowCreateError(LockitKey.auth_error_email_invalid.Translate());
                return;
            }

            // An invite must come from BeginRegistration first, either restored from the store or
            // issued by the server.
            if (string.IsNullOrWhiteSpace(_pendingInviteCode))
            {
                _view.ShowCreateError(LockitKey.auth_error_recovery_code_unavailable.Translate());
                return;
            }

            if (!HasInternetConnection())
            {
                ShowCreateAccountError(LockitKey.auth_error_authorization_unreachable);
                return;
            }

            CreateAccountAsync(_pendingInviteCode, password, email.Trim()).Forget();
        }

        private void BeginRegistration()
        {
            if (_isSubmitting)
            {
                return;
            }

            // A still-valid stored invite is reused without a network call, so reopening
            // registration before it expires shows the same code.
            if (_store.TryGetPendingInvite(out string pendingInviteCode))
            {
                _pendingInviteCode = pendingInviteCode;
                _view.ShowCreatePanel(pendingInviteCode);
                return;
            }

            if (!HasInternetConnection())
            {
                ShowAuthenticationError(LockitKey.auth_error_authorization_unreachable);
                return;
            }

            BeginRegistrationAsync().Forget();
        }

        /// <summary>
        /// The token is saved before the overlay closes, so a later TryRestoreSessionAsync can
        /// validate it.
        /// </summary>
        private async UniTaskVoid LoginAsync(string inviteCode, string password)
        {
            SetSubmitting(true);
            try
            {
                AuthResult result = await _client.LoginAsync(inviteCode, password);
                _store.Save(result.SessionToken);
                CompleteAuthentication();
            }
            catch (AuthApiException exception)
            {
                UnityEngine.Debug.LogException(exception);
                ShowAuthenticationError(GetRequestFailureKey(exception));
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                _view.ShowError(LockitKey.auth_error_authorization_unreachable.Translate());
            }
            finally
            {
                SetSubmitting(false);
            }
        }

        private async UniTaskVoid BeginRegistrationAsync()
        {
            SetSubmitting(true);
            try
            {
                RegistrationInviteResult result = await _client.CreateRegistrationInviteAsync();
                // Both fields are required. An empty code cannot be registered, and
                // SavePendingInvite throws on an unparsable expiry.
                if (string.IsNullOrWhiteSpace(result.InviteCode) || string.IsNullOrWhiteSpace(result.ExpiresAt))
                {
                    _view.ShowError(LockitKey.auth_error_recovery_code_missing.Translate());
                    return;
                }

                // Persisted before the panel is shown, so a later BeginRegistration call can reuse
                // it through TryGetPendingInvite.
                _store.SavePendingInvite(result.InviteCode, result.ExpiresAt);
                _pendingInviteCode = result.InviteCode;
                _view.ShowCreatePanel(result.InviteCode);
            }
            catch (AuthApiException exception)
            {
                UnityEngine.Debug.LogException(exception);
                ShowAuthenticationError(GetRequestFailureKey(exception));
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                _view.ShowError(LockitKey.auth_error_authorization_unreachable.Translate());
            }
            finally
            {
                SetSubmitting(false);
            }
        }

        private async UniTaskVoid CreateAccountAsync(string inviteCode, string password, string email)
        {
            SetSubmitting(true);
            try
            {
                AuthResult result = await _client.RegisterAsync(inviteCode, password, email);
                _store.Save(result.SessionToken);
                // Registration consumes the invite, so it is dropped from both the store and the
                // field.
                _store.ClearPendingInvite();
                _pendingInviteCode = null;
                CompleteAuthentication();
            }
            catch (AuthApiException exception)
            {
                UnityEngine.Debug.LogException(exception);
                // HasErrorCode searches the raw response body, so this matches the code wherever
                // it appears there.
                ShowCreateAccountError(exception.HasErrorCode("email_already_in_use")
                    ? LockitKey.auth_error_email_already_in_use
                    : GetRequestFailureKey(exception));
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                _view.ShowCreateError(LockitKey.auth_error_authorization_unreachable.Translate());
            }
            finally
            {
                SetSubmitting(false);
            }
        }

        /// <summary>
        /// The reply is not inspected: any response that does not throw shows the reset-code-sent
        /// notice, whatever its content.
        /// </summary>
        private async UniTaskVoid RequestPasswordResetAsync(string email)
        {
            SetSubmitting(true);
            try
            {
                await _client.RequestPasswordResetAsync(email);
                ShowAuthenticationInfo(LockitKey.auth_info_password_reset_code_sent);
            }
            catch (AuthApiException exception)
            {
                UnityEngine.Debug.LogException(exception);
                ShowAuthenticationError(GetRequestFailureKey(exception));
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                _view.ShowError(LockitKey.auth_error_authorization_unreachable.Translate());
            }
            finally
            {
                SetSubmitting(false);
            }
        }

        /// <summary>
        /// The cooldown is checked before input validation, so during a cooldown even an empty
        /// email gets the wait message.
        /// </summary>
        private void RequestRecoveryCode(string email)
        {
            UnityEngine.Debug.Log("[WOH_AUTH] recovery_code_restore_clicked");
            if (_isSubmitting)
            {
                UnityEngine.Debug.Log("[WOH_AUTH] recovery_code_restore_ignored reason=request_in_progress");
                return;
            }

            if (IsEmailDeliveryOnCooldown(_recoveryCodeCooldownEndsAt))
            {
                UnityEngine.Debug.Log("[WOH_AUTH] recovery_code_restore_ignored reason=client_cooldown");
                // Example: the cooldown ends at 100.2 and now is 40.5, so CeilToInt(59.7) reports
                // 60 seconds.
                ShowRecoveryRequestError(GetRateLimitedMessage(GetClientCooldownSeconds(_recoveryCodeCooldownEndsAt)));
                return;
            }

            if (string.IsNullOrWhiteSpace(email))
            {
                UnityEngine.Debug.Log("[WOH_AUTH] recovery_code_restore_rejected reason=email_required");
                ShowRecoveryRequestError(LockitKey.auth_error_email_required.Translate());
                return;
            }

            if (!IsEmail(email))
            {
                UnityEngine.Debug.Log("[WOH_AUTH] recovery_code_restore_rejected reason=invalid_email");
                ShowRecoveryRequestError(LockitKey.auth_error_email_invalid.Translate());
                return;
            }

            if (!HasInternetConnection())
            {
                ShowRecoveryRequestError(LockitKey.auth_error_authorization_unreachable.Translate());
                return;
            }

            RequestRecoveryCodeAsync(email.Trim()).Forget();
        }

        /// <summary>
        /// Runs the same checks as RequestRecoveryCode, plus a recovery-code format check. Both
        /// values are trimmed before sending.
        /// </summary>
        private void RequestGeneratedPassword(string email, string recoveryCode)
        {
            UnityEngine.Debug.Log("[WOH_AUTH] generated_password_restore_clicked");
            if (_isSubmitting)
            {
                UnityEngine.Debug.Log("[WOH_AUTH] generated_password_restore_ignored reason=request_in_progress");
                return;
            }

            if (IsEmailDeliveryOnCooldown(_generatedPasswordCooldownEndsAt))
            {
                UnityEngine.Debug.Log("[WOH_AUTH] generated_password_restore_ignored reason=client_cooldown");
                ShowRecoveryRequestError(GetRateLimitedMessage(GetClientCooldownSeconds(_generatedPasswordCooldownEndsAt)));
                return;
            }

            if (string.IsNullOrWhiteSpace(email))
            {
                UnityEngine.Debug.Log("[WOH_AUTH] generated_password_restore_rejected reason=email_required");
                ShowRecoveryRequestError(LockitKey.auth_error_email_required.Translate());
                return;
            }

            if (!IsEmail(email))
            {
                UnityEngine.Debug.Log("[WOH_AUTH] generated_password_restore_rejected reason=invalid_email");
                ShowRecoveryRequestError(LockitKey.auth_error_email_invalid.Translate());
                return;
            }

            if (!IsRecoveryCode(recoveryCode))
            {
                UnityEngine.Debug.Log("[WOH_AUTH] generated_password_restore_rejected reason=invalid_recovery_code_format");
                // The code-input prompt text doubles as the format error shown here.
                ShowRecoveryRequestError(LockitKey.popup_auth_input_code.Translate());
                return;
            }

            if (!HasInternetConnection())
            {
                ShowRecoveryRequestError(LockitKey.auth_error_authorization_unreachable.Translate());
                return;
            }

            RequestGeneratedPasswordAsync(email.Trim(), recoveryCode.Trim()).Forget();
        }

        private async UniTaskVoid RequestRecoveryCodeAsync(string email)
        {
            SetSubmitting(true);
            try
            {
                PasswordResetRequestResult result = await _client.RequestRecoveryCodeAsync(email);
                if (result.Accepted)
                {
                    // The cooldown starts only on acceptance, so a refused or failed request can
                    // be retried at once.
                    _recoveryCodeCooldownEndsAt = UnityEngine.Time.realtimeSinceStartup + EMAIL_DELIVERY_COOLDOWN_SECONDS;
                    ShowRecoveryRequestInfo(LockitKey.auth_info_recovery_code_sent);
                }
                else
                {
                    // false picks the recovery-code fallback message when DeliveryStatus is
                    // unrecognised.
                    ShowRecoveryRequestError(result, false);
                }

                // Logged after either branch, but not when the call throws.
                UnityEngine.Debug.Log($"[WOH_AUTH] recovery_code_restore_completed delivery_status={result.DeliveryStatus}");
            }
            catch (AuthApiException exception)
            {
                UnityEngine.Debug.LogException(exception);
                // These messages go only to the popup, not inline in the view.
                ShowRecoveryRequestError(GetRequestFailureKey(exception).Translate());
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                ShowRecoveryRequestError();
            }
            finally
            {
                SetSubmitting(false);
            }
        }

        private async UniTaskVoid RequestGeneratedPasswordAsync(string email, string recoveryCode)
        {
            SetSubmitting(true);
            try
            {
                PasswordResetRequestResult result = await _client.RequestGeneratedPasswordAsync(email, recoveryCode);
                if (result.Accepted)
                {
                    _generatedPasswordCooldownEndsAt = UnityEngine.Time.realtimeSinceStartup + EMAIL_DELIVERY_COOLDOWN_SECONDS;
                    ShowRecoveryRequestInfo(LockitKey.auth_info_generated_password_sent);
                }
                else
                {
                    // true picks the password-reset fallback message when DeliveryStatus is
                    // unrecognised.
                    ShowRecoveryRequestError(result, true);
                }

                UnityEngine.Debug.Log($"[WOH_AUTH] generated_password_restore_completed delivery_status={result.DeliveryStatus}");
            }
            catch (AuthApiException exception)
            {
                UnityEngine.Debug.LogException(exception);
                ShowRecoveryRequestError(GetRequestFailureKey(exception).Translate());
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                ShowRecoveryRequestError();
            }
            finally
            {
                SetSubmitting(false);
            }
        }

        /// <summary>
        /// Unlike login, this method does not call CompleteAuthentication. It saves the token and
        /// has the view show the recovery code returned with the result.
        /// </summary>
        private async UniTaskVoid ConfirmPasswordResetAsync(string resetCode, string password)
        {
            SetSubmitting(true);
            try
            {
                AuthResult result = await _client.ConfirmPasswordResetAsync(resetCode, password);
                _store.Save(result.SessionToken);
                _view.ShowRecoveredAccess(result.RecoveryCode);
            }
            catch (AuthApiException exception)
            {
                UnityEngine.Debug.LogException(exception);
                ShowAuthenticationError(GetRequestFailureKey(exception));
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                _view.ShowError(LockitKey.auth_error_authorization_unreachable.Translate());
            }
            finally
            {
                SetSubmitting(false);
            }
        }

        /// <summary>
        /// Called with true at the start of every request and with false in every finally. The flag
        /// therefore clears after success, after a handled failure and after an early return inside
        /// the try.
        /// </summary>
        private void SetSubmitting(bool isSubmitting)
        {
            _isSubmitting = isSubmitting;
            // _view is null until WaitForAuthenticationAsync opens it.
            if (_view != null)
            {
                _view.SetRequestControlsInteractable(!isSubmitting);
            }
        }

        /// <summary>
        /// Reads only the device's reported reachability. A request can still fail afterwards, and
        /// the callers' catch blocks handle that.
        /// </summary>
        private static bool HasInternetConnection()
        {
            return UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;
        }

        /// <summary>
        /// A positive status means the server answered, so the message says the request failed.
        /// Status 0 means no response arrived, so it says the service is unreachable.
        /// </summary>
        private static LockitKey GetRequestFailureKey(AuthApiException exception)
        {
            return exception.StatusCode > 0
                ? LockitKey.auth_error_authorization_request_failed
                : LockitKey.auth_error_authorization_unreachable;
        }

        /// <summary>
        /// Sign-in panel errors appear both inline and in a message popup. The recovery-request
        /// helpers below use the popup only.
        /// </summary>
        private void ShowAuthenticationError(LockitKey key)
        {
            string message = key.Translate();
            _view.ShowError(message);
            _windowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Error, message);
        }

        /// <summary>
        /// Only length is checked: 12 or more characters, whitespace counted.
        /// </summary>
        private static bool IsValidPassword(string password)
        {
            return password != null && password.Length >= 12;
        }

        private static bool IsEmail(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            string email = value.Trim();
            int atIndex = email.IndexOf('@');
            if (email.Length > 254
                || atIndex <= 0
                || atIndex > 64
                || email[0] == '.'
                || email[atIndex - 1] == '.'
                || email.IndexOf("..", StringComparison.Ordinal) >= 0)
            {
                return false;
            }

            return Regex.IsMatch(email, EMAIL_PATTERN, RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// The value is trimmed before matching, so surrounding spaces are accepted.
        /// </summary>
        private static bool IsRecoveryCode(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && Regex.IsMatch(value.Trim(), RECOVERY_CODE_PATTERN, RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Time.realtimeSinceStartup keeps advancing while the game is paused or the time scale is
        /// zero, so the cooldown still runs out.
        /// </summary>
        private static bool IsEmailDeliveryOnCooldown(float cooldownEndsAt)
        {
            return UnityEngine.Time.realtimeSinceStartup < cooldownEndsAt;
        }

        private static int GetClientCooldownSeconds(float cooldownEndsAt)
        {
            return UnityEngine.Mathf.CeilToInt(cooldownEndsAt - UnityEngine.Time.realtimeSinceStartup);
        }

        private void ShowRecoveryRequestError()
        {
            ShowRecoveryRequestError(LockitKey.auth_error_authorization_unreachable.Translate());
        }

        private void ShowRecoveryRequestError(PasswordResetRequestResult result, bool isPasswordReset)
        {
            ShowRecoveryRequestError(GetRecoveryRequestErrorMessage(result, isPasswordReset));
        }

        private void ShowRecoveryRequestError(string message)
        {
            _windowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Error, message);
        }

        private void ShowRecoveryRequestInfo(LockitKey key)
        {
            string message = key.Translate();
            _windowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Info, message);
        }

        private void ShowAuthenticationInfo(LockitKey key)
        {
            string message = key.Translate();
            _view.ShowError(message);
            _windowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Info, message);
        }

        private void ShowCreateAccountError(LockitKey key)
        {
            string message = key.Translate();
            _view.ShowCreateError(message);
            _windowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Error, message);
        }

        /// <summary>
        /// Maps the server's DeliveryStatus to a message. credentials_not_matched and
        /// credentials_changed share one text. Any other status, null included, falls back to a
        /// message chosen by isPasswordReset.
        /// </summary>
        private static string GetRecoveryRequestErrorMessage(PasswordResetRequestResult result, bool isPasswordReset)
        {
            switch (result.DeliveryStatus)
            {
                case "email_not_found":
                    return LockitKey.auth_error_email_not_found.Translate();
                case "invalid_email":
                    return LockitKey.auth_error_email_invalid.Translate();
                case "invalid_recovery_code":
                    return LockitKey.auth_error_recovery_code_invalid.Translate();
                case "credentials_not_matched":
                    return LockitKey.auth_error_recovery_credentials_invalid.Translate();
                case "credentials_changed":
                    return LockitKey.auth_error_recovery_credentials_invalid.Translate();
                case "recovery_code_not_found":
                    return LockitKey.auth_error_recovery_code_not_available.Translate();
                case "rate_limited":
                    return GetRateLimitedMessage(result.RetryAfterSeconds);
                case "mail_failed":
                    return LockitKey.auth_error_email_delivery_failed.Translate();
                default:
                    return isPasswordReset
                        ? LockitKey.auth_error_password_reset_failed.Translate()
                        : LockitKey.auth_error_recovery_code_restore_failed.Translate();
            }
        }

        /// <summary>
        /// Zero or negative seconds give the generic text. Otherwise the seconds are formatted into
        /// the translated rate-limit text.
        /// </summary>
        private static string GetRateLimitedMessage(int retryAfterSeconds)
        {
            if (retryAfterSeconds <= 0)
            {
                return LockitKey.auth_error_recovery_request_rate_limited_generic.Translate();
            }

            return string.Format(LockitKey.auth_error_recovery_request_rate_limited.Translate(), retryAfterSeconds);
        }

        /// <summary>
        /// Requires _completionSource, which WaitForAuthenticationAsync creates before wiring any
        /// handler. The awaited task finishes from the callback handed to Close, not immediately.
        /// </summary>
        private void CompleteAuthentication()
        {
            _view.Close(() =>
            {
                // TrySetResult has no effect if the task has already finished.
                _completionSource.TrySetResult();
            });
        }
    }
}
