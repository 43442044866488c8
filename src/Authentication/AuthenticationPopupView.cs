using NorroVel.Localizations;
using NorroVel.Windows;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Authentication
{
    /// <summary>
    /// Provides the compact account access controls.
    /// </summary>
    public sealed class AuthenticationPopupView : BaseWindow
    {
        /// <summary>
        /// Panel roots switched by the Show methods, which leave exactly one of the three active
        /// after each call.
        /// </summary>
        [SerializeField]
        private GameObject _panelLogin;
        [SerializeField]
        private GameObject _panelCreate;
        [SerializeField]
        private GameObject _panelRestore;
        [SerializeField]
        private TMP_InputField _inviteCodeInput;
        /// <summary>
        /// Its text is passed unchanged, without trimming, as the second argument of the login
        /// callback.
        /// </summary>
        [SerializeField]
        private TMP_InputField _passwordInput;
        [SerializeField]
        private Button _signInButton;
        [SerializeField]
        private Button _registerButton;
        [SerializeField]
        private Button _restoreButton;
        [SerializeField]
        private TMP_Text _errorLabel;
        /// <summary>
        /// Shows the invite code from ShowCreatePanel or the recovery code from
        /// ShowRecoveredAccess; the same value is also put on the system clipboard.
        /// </summary>
        [SerializeField]
        private TMP_Text _createInviteCode;
        [SerializeField]
        private TMP_InputField _createEmailInput;
        [SerializeField]
        private TMP_InputField _createPasswordInput;
        [SerializeField]
        private TMP_InputField _createPasswordConfirmationInput;
        [SerializeField]
        private Button _createSignInButton;
        /// <summary>
        /// Optional, since every use is null-checked. It is shown on the create and restore panels
        /// and hidden on the login panel and in recovered-access mode.
        /// </summary>
        [SerializeField]
        private Button _backToLoginButton;
        [SerializeField]
        private TMP_Text _createStatusLabel;
        [SerializeField]
        private TMP_InputField _restoreEmailInput;
        [SerializeField]
        private TMP_InputField _restoreCodeInput;
        [SerializeField]
        private Button _restoreCodeButton;
        [SerializeField]
        private Button _resetPasswordButton;
        /// <summary>
        /// Assigned only through SetSubmitHandlers and may stay null; each click handler invokes
        /// its callback with ?.
        /// </summary>
        private System.Action<string, string> _loginHandler;
        private System.Action _beginRegistrationHandler;
        private System.Action<string, string, string> _createAccountHandler;
        private System.Action<string> _requestRecoveryCodeHandler;
        private System.Action<string, string> _requestGeneratedPasswordHandler;
        private System.Action _recoveredAccessHandler;
        /// <summary>
        /// True only between ShowRecoveredAccess and the next ShowCreatePanel or ShowLoginPanel.
        /// While true, the create panel's confirm button calls _recoveredAccessHandler instead of
        /// creating an account.
        /// </summary>
        private bool _isShowingRecoveredAccess;

        public override void InitializeWindow(WindowsManager manager)
        {
            // Listeners are added here once and removed in OnDestroy; UnityEvent.AddListener does
            // not reject duplicates, so a second call would register each one again.
            base.InitializeWindow(manager);
            _signInButton.onClick.AddListener(OnSignInClicked);
            _registerButton.onClick.AddListener(OnRegisterClicked);
            // The restore button only switches panels; it calls no callback.
            _restoreButton.onClick.AddListener(ShowRestorePanel);
            _createSignInButton.onClick.AddListener(OnCreateSignInClicked);
            _restoreCodeButton.onClick.AddListener(OnRestoreCodeClicked);
            _resetPasswordButton.onClick.AddListener(OnResetPasswordClicked);
            if (_backToLoginButton != null) { _backToLoginButton.onClick.AddListener(ShowLoginPanel); }
        }

        /// <summary>
        /// Configures access commands.
        /// </summary>
        public void SetSubmitHandlers(System.Action<string, string> loginHandler,
            System.Action beginRegistrationHandler,
            System.Action<string, string, string> createAccountHandler,
            System.Action<string> requestRecoveryCodeHandler,
            System.Action<string, string> requestGeneratedPasswordHandler,
            System.Action recoveredAccessHandler)
        {
            // Mapping to buttons: sign-in gets login, register gets begin-registration, the create
            // confirm gets create-account or recovered-access, the restore-code button gets
            // recovery-code, and reset-password gets generated-password.
            _loginHandler = loginHandler;
            _beginRegistrationHandler = beginRegistrationHandler;
            _createAccountHandler = createAccountHandler;
            _requestRecoveryCodeHandler = requestRecoveryCodeHandler;
            _requestGeneratedPasswordHandler = requestGeneratedPasswordHandler;
            _recoveredAccessHandler = recoveredAccessHandler;
            // Assigning handlers also resets the popup to the login panel, which hides the error
            // label and clears the restore inputs.
            ShowLoginPanel();
        }

        /// <summary>
        /// Reports a message in the error label.
        /// </summary>
        public void ShowError(string message)
        {
            // The label stays visible until ShowLoginPanel hides it; switching to the create or
            // restore panel leaves it as it is.
            _errorLabel.text = message;
            _errorLabel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reports message in the create panel.
        /// </summary>
        public void ShowCreateError(string message)
        {
            // Writes into the same label that ShowCreatePanel and ShowRecoveredAccess fill with
            // their status text, so whichever runs last wins.
            _createStatusLabel.text = message;
        }

        /// <summary>
        /// Enables or disables all request controls.
        /// </summary>
        public void SetRequestControlsInteractable(bool isInteractable)
        {
            // All six buttons, plus the optional back button, share one flag; the input fields
            // stay editable.
            _signInButton.interactable = isInteractable;
            _registerButton.interactable = isInteractable;
            _restoreButton.interactable = isInteractable;
            _createSignInButton.interactable = isInteractable;
            _restoreCodeButton.interactable = isInteractable;
            _resetPasswordButton.interactable = isInteractable;
            if (_backToLoginButton != null) { _backToLoginButton.interactable = isInteractable; }
        }

        /// <summary>
        /// Replaces sign-in with access creation and copies the invite code.
        /// </summary>
        public void ShowCreatePanel(string inviteCode)
        {
            // Clearing the flag routes the confirm button to _createAccountHandler.
            _isShowingRecoveredAccess = false;
            // Copies the code to the operating system clipboard through Unity, replacing whatever
            // it held.
            GUIUtility.systemCopyBuffer = inviteCode;
            _panelLogin.SetActive(false);
            _panelCreate.SetActive(true);
            _panelRestore.SetActive(false);
            if (_backToLoginButton != null) { _backToLoginButton.gameObject.SetActive(true); }
            _createInviteCode.text = inviteCode;
            // The status text is reset on every call, replacing any earlier ShowCreateError
            // message.
            _createStatusLabel.text = LockitKey.auth_status_save_recovery_code.Translate();
            _createEmailInput.gameObject.SetActive(true);
            _createPasswordInput.interactable = true;
            _createPasswordConfirmationInput.interactable = true;
            // Fields that ShowRecoveredAccess hid are shown again, so the panel works after either
            // entry point.
            _createPasswordInput.gameObject.SetActive(true);
            _createPasswordConfirmationInput.gameObject.SetActive(true);
            _createSignInButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the recovered access code and copies it.
        /// </summary>
        public void ShowRecoveredAccess(string recoveryCode)
        {
            // Set first, so that a confirm click from now on runs _recoveredAccessHandler.
            _isShowingRecoveredAccess = true;
            GUIUtility.systemCopyBuffer = recoveryCode;
            _panelLogin.SetActive(false);
            _panelCreate.SetActive(true);
            _panelRestore.SetActive(false);
            // There is no back button in this mode; the confirm button is the way onward.
            if (_backToLoginButton != null) { _backToLoginButton.gameObject.SetActive(false); }
            _createInviteCode.text = recoveryCode;
            _createStatusLabel.text = LockitKey.auth_status_recovered_access.Translate();
            // Email and password fields are hidden because the confirm button sends none of them
            // in this mode; their texts are left untouched.
            _createEmailInput.gameObject.SetActive(false);
            _createPasswordInput.gameObject.SetActive(false);
            _createPasswordConfirmationInput.gameObject.SetActive(false);
            _createSignInButton.gameObject.SetActive(true);
        }

        private void ShowLoginPanel()
        {
            _panelLogin.SetActive(true);
            _panelCreate.SetActive(false);
            _panelRestore.SetActive(false);
            // placeholder is typed as a Graphic; only a TMP_Text placeholder gets the text, and
            // any other kind is left as it is.
            if (_inviteCodeInput.placeholder is TMP_Text placeholder)
            {
                placeholder.text = LockitKey.auth_placeholder_recovery_code_or_email.Translate();
            }
            if (_backToLoginButton != null) { _backToLoginButton.gameObject.SetActive(false); }
            // Restore inputs are cleared here, but the login code and password fields keep their
            // text.
            _restoreEmailInput.text = string.Empty;
            _restoreCodeInput.text = string.Empty;
            // Hides any message set by ShowError.
            _errorLabel.gameObject.SetActive(false);
            // Leaving the create panel ends recovered-access mode.
            _isShowingRecoveredAccess = false;
        }

        private void ShowRestorePanel()
        {
            _panelLogin.SetActive(false);
            _panelCreate.SetActive(false);
            _panelRestore.SetActive(true);
            if (_backToLoginButton != null) { _backToLoginButton.gameObject.SetActive(true); }
            // Only the code is cleared; an email typed earlier stays until ShowLoginPanel clears
            // both.
            _restoreCodeInput.text = string.Empty;
        }

        private void OnRegisterClicked()
        {
            _beginRegistrationHandler?.Invoke();
        }

        private void OnSignInClicked()
        {
            // Both texts are passed raw, including empty strings; validation is left to the
            // callback.
            _loginHandler?.Invoke(_inviteCodeInput.text, _passwordInput.text);
        }

        private void OnCreateSignInClicked()
        {
            // The same button has two meanings, chosen by the flag.
            if (_isShowingRecoveredAccess)
            {
                _recoveredAccessHandler?.Invoke();
                return;
            }
            // Password and confirmation are passed separately; the view does not compare them.
            _createAccountHandler?.Invoke(_createEmailInput.text, _createPasswordInput.text, _createPasswordConfirmationInput.text);
        }

        private void OnRestoreCodeClicked()
        {
            // Only the email is sent when asking for a recovery code.
            _requestRecoveryCodeHandler?.Invoke(_restoreEmailInput.text);
        }

        private void OnResetPasswordClicked()
        {
            // Sends the restore email together with whatever is in the restore code field.
            _requestGeneratedPasswordHandler?.Invoke(_restoreEmailInput.text, _restoreCodeInput.text);
        }

        private void OnDestroy()
        {
            // Destroyed Unity objects compare equal to null, so each button is checked before its
            // listener is removed.
            if (_signInButton != null) { _signInButton.onClick.RemoveListener(OnSignInClicked); }
            if (_registerButton != null) { _registerButton.onClick.RemoveListener(OnRegisterClicked); }
            if (_restoreButton != null) { _restoreButton.onClick.RemoveListener(ShowRestorePanel); }
            if (_createSignInButton != null) { _createSignInButton.onClick.RemoveListener(OnCreateSignInClicked); }
            if (_restoreCodeButton != null) { _restoreCodeButton.onClick.RemoveListener(OnRestoreCodeClicked); }
            if (_resetPasswordButton != null) { _resetPasswordButton.onClick.RemoveListener(OnResetPasswordClicked); }
            if (_backToLoginButton != null) { _backToLoginButton.onClick.RemoveListener(ShowLoginPanel); }
        }
    }
}
