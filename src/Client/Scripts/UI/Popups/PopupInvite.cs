/*
 * Shows a party invitation with a 20-second countdown and sends the player's accept or decline.
 * InitializeInvitation stores the invitation and starts RunTimerAsync with a token tied to the
 * object's lifetime. The loop redraws the remaining seconds every 100 ms until the invite is
 * resolved, replaced or out of time, and on timeout it expires the invite and closes. Accept,
 * Decline (also the close button) and Dispose all set _resolved first, so only the first of them
 * reports to PartyService. Messages go to the in-game log and trace lines to the Unity console.
 */
using Cysharp.Threading.Tasks;
using NorroVel.Windows;
using PurrNet;
using Server.Party;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Scripts.UI.Popups
{
    public sealed class PopupInvite : BaseWindow
    {
        private const int TIMER_REFRESH_MILLISECONDS = 100;

        [SerializeField] private Button _acceptButton;
        [SerializeField] private TMPro.TMP_Text _description;

        /// <summary>
        /// Replaced on each InitializeInvitation and null whenever no timer runs.
        /// </summary>
        private CancellationTokenSource _timerCancellation;

        /// <summary>
        /// 0 means no invitation was set; Dispose and CanResolveInvitation both treat it that way.
        /// </summary>
        private uint _invitationId;
        private PlayerID _inviter;
        private string _inviterLabel;
        /// <summary>
        /// Set once the invite is accepted, declined or expired, so no second request or expiry is
        /// sent.
        /// </summary>
        private bool _resolved;

        /// <summary>
        /// Reused on every refresh so the countdown text is built without new strings every 100 ms.
        /// </summary>
        private readonly StringBuilder _descriptionBuilder = new StringBuilder(96);

        public override void InitializeWindow(WindowsManager manager)
        {
            base.InitializeWindow(manager);
            // Added here and removed in OnDestroy.
            _acceptButton.onClick.AddListener(Accept);
        }

        public void InitializeInvitation(uint invitationId, PlayerID inviter)
        {
            // Stops any earlier countdown before the fields change, so reusing the popup leaves
            // only one timer running.
            CancelTimer();
            _invitationId = invitationId;
            _inviter = inviter;
            _resolved = false;
            _inviterLabel = ResolveInviterLabel(inviter);

            Debug.Log($"[PartyInviteTrace] side=client stage=popup_initialized invitationId={invitationId} inviter={inviter} " +
                      $"inviterLabel={_inviterLabel}", this);

            AddGameLog($"{_inviterLabel} приглашает вас в группу.", Color.yellow);

            // Linking to the destroy token means destroying the popup also cancels the loop, not
            // only CancelTimer.
            _timerCancellation = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            RunTimerAsync(invitationId, _timerCancellation.Token).Forget();
        }

        public override void Dispose()
        {
            // Closing without a choice reports the invitation as expired.
            if (!_resolved && _invitationId != 0)
            {
                _resolved = true;
                PartyService.ExpireClientInvitation(_invitationId);
            }

            CancelTimer();
            base.Dispose();
        }

        protected override void OnCloseButtonClicked()
        {
            Decline();
        }

        private async UniTaskVoid RunTimerAsync(uint invitationId, CancellationToken cancellationToken)
        {
            // Real time, like the Realtime delay below, so timeScale changes don't stretch the
            // countdown.
            var expiresAt = Time.realtimeSinceStartup + 20f;

            try
            {
                // The loop keeps its own id, so if a newer invitation replaces it, the old loop
                // exits without expiring the new one.
                while (!_resolved && invitationId == _invitationId)
                {
                    var secondsRemaining = expiresAt - Time.realtimeSinceStartup;
                    if (secondsRemaining <= 0f) break;

                    // Rounding up shows 19.95 s as 20 and 0.3 s as 1, so the text never reads 0
                    // while the invite is active.
                    UpdateDescription(Mathf.CeilToInt(secondsRemaining));
                    await UniTask.Delay(TIMER_REFRESH_MILLISECONDS, DelayType.Realtime,
                        PlayerLoopTiming.Update, cancellationToken);
                }
            }
            catch (System.OperationCanceledException)
            {
                return;
            }

            // Only a genuine timeout continues; exits caused by resolving, replacement or
            // cancellation stop here.
            if (_resolved || invitationId != _invitationId || cancellationToken.IsCancellationRequested)
                return;

            _resolved = true;
            PartyService.ExpireClientInvitation(invitationId);
            Debug.Log($"[PartyInviteTrace] side=client stage=expired invitationId={invitationId} inviter={_inviter} " +
                      $"inviterLabel={_inviterLabel}", this);
            AddGameLog($"Приглашение в группу от {_inviterLabel} истекло.", Color.gray);
            Close();
        }

        private void Accept()
        {
            // Besides the local flags, the service's current client invitation must match, so a
            // stale popup sends nothing.
            if (!CanResolveInvitation()) return;

            // Flag and timer are settled before the request, so the loop can't expire the invite
            // meanwhile and Dispose won't report an expiry.
            _resolved = true;
            CancelTimer();
            var invitationId = _invitationId;
            var requestSent = PartyService.Current.RequestAccept(invitationId);
            Debug.Log($"[PartyInviteTrace] side=client stage=accept_clicked invitationId={invitationId} inviter={_inviter} " +
                      $"inviterLabel={_inviterLabel} requestSent={requestSent}", this);
            // If no request was sent, a red failure message is logged; the popup closes either
            // way.
            AddGameLog(requestSent ? $"Вы приняли приглашение в группу от {_inviterLabel}." : "Не удалось принять приглашение в группу.",
                requestSent ? Color.green : Color.red);
            Close();
        }

        private void Decline()
        {
            // When the invite can't be resolved, the popup just closes and no decline is sent.
            if (!CanResolveInvitation())
            {
                Close();
                return;
            }

            _resolved = true;
            CancelTimer();
            var invitationId = _invitationId;
            var requestSent = PartyService.Current.RequestDecline(invitationId);
            Debug.Log($"[PartyInviteTrace] side=client stage=decline_clicked invitationId={invitationId} inviter={_inviter} " +
                      $"inviterLabel={_inviterLabel} requestSent={requestSent}", this);
            AddGameLog(requestSent ? $"Вы отклонили приглашение в группу от {_inviterLabel}." : "Не удалось отклонить приглашение в группу.",
                requestSent ? Color.yellow : Color.red);
            Close();
        }

        private static void AddGameLog(string message, Color color)
        {
            global::UI.Message.GLog.I?.AddMessages(global::UI.Message.GLogMessageType.System, message, color);
        }

        private bool CanResolveInvitation()
        {
            // All four must hold: not yet resolved, an id was set, a service exists, and its
            // client invitation is this one.
            return !_resolved
                   && _invitationId != 0
                   && PartyService.Current != null
                   && PartyService.ClientInvitationId == _invitationId;
        }

        private void UpdateDescription(int secondsRemaining)
        {
            _descriptionBuilder.Clear();
            _descriptionBuilder.Append("Приглашение в группу от ");
            _descriptionBuilder.Append(_inviterLabel);
            _descriptionBuilder.Append(".\nОсталось: ");
            _descriptionBuilder.Append(secondsRemaining);
            _descriptionBuilder.Append(" сек.");
            _description.SetText(_descriptionBuilder);
        }

        private static string ResolveInviterLabel(PlayerID inviter)
        {
            // Falls back to the PlayerID's string when no identity is found or its name is blank.
            if (PlayerIdentity<Server.HeroIdentity>.TryGetPlayer(inviter, out var inviterIdentity)
                && inviterIdentity != null
                && !string.IsNullOrWhiteSpace(inviterIdentity.PlayerName))
            {
                return inviterIdentity.PlayerName;
            }

            return inviter.ToString();
        }

        private void CancelTimer()
        {
            // Nulling the field makes later calls do nothing.
            if (_timerCancellation == null) return;

            _timerCancellation.Cancel();
            _timerCancellation.Dispose();
            _timerCancellation = null;
        }

        private void OnDestroy()
        {
            CancelTimer();
            _acceptButton.onClick.RemoveListener(Accept);
        }
    }
}
