/*
 * Bridges party events raised by PartyService to the client UI. Initialize subscribes to the
 * static invitation and rejection events, and Dispose removes the same handlers, so the
 * presenter's lifetime must pair both calls or the handlers stay attached. An invitation opens a
 * PopupInvite through the injected WindowsManager. A rejection is logged and shown as a red system
 * message with a readable reason.
 */
using UnityEngine;
using VContainer;
using VContainer.Unity;
using NorroVel.Windows;
using PurrNet;
using Client.Scripts.UI.Popups;
using Server;
using Server.Party;

namespace UI.Party
{
    /// <summary>
    /// Связывает серверное приглашение в группу с клиентским popup-менеджером.
    /// </summary>
    public sealed class PartyInvitationPresenter : IInitializable, System.IDisposable
    {
        private readonly WindowsManager _windowsManager;

        public PartyInvitationPresenter(WindowsManager windowsManager)
        {
            _windowsManager = windowsManager;
        }

        public void Initialize()
        {
            PartyService.OnInvitationReceived += ShowInvitation;
            PartyService.OnCommandRejected += ShowCommandRejected;
        }

        public void Dispose()
        {
            PartyService.OnInvitationReceived -= ShowInvitation;
            PartyService.OnCommandRejected -= ShowCommandRejected;
        }

        private void ShowInvitation(uint invitationId, PlayerID inviter)
        {
            // An id of 0 is ignored, and the Unity boolean check also skips the popup when the
            // manager is missing or destroyed.
            if (invitationId == 0 || !_windowsManager)
                return;
            // The lambda hands the invitation id and the inviter to the PopupInvite instance that
            // Open supplies.
            _windowsManager.Open<PopupInvite>(popup => popup.InitializeInvitation(invitationId, inviter));
        }

        private static void ShowCommandRejected(PartyRejectReason reason)
        {
            Debug.LogWarning($"[PartyInviteTrace] side=client stage=command_rejected reason={reason}");
            UI.Message.GLog.I?.AddMessages(UI.Message.GLogMessageType.System, $"Действие с группой отклонено: {ResolveRejectReason(reason)}.", Color.red);
        }

        /// <summary>
        /// Maps each listed reason to Russian text for the chat line, and any value not listed here
        /// falls to the unknown-reason text.
        /// </summary>
        private static string ResolveRejectReason(PartyRejectReason reason) => reason switch
        {
            PartyRejectReason.ServiceUnavailable => "сервис группы недоступен",
            PartyRejectReason.RateLimited => "слишком много запросов",
            PartyRejectReason.InvalidRequest => "некорректный запрос",
            PartyRejectReason.PlayerUnavailable => "игрок недоступен",
            PartyRejectReason.AlreadyInParty => "игрок уже состоит в группе",
            PartyRejectReason.NotLeader => "действие доступно только лидеру",
            PartyRejectReason.PartyFull => "группа заполнена",
            PartyRejectReason.InvitationMissing => "приглашение больше не существует",
            PartyRejectReason.InvitationExpired => "время приглашения истекло",
            _ => "неизвестная причина"
        };

        /// <summary>
        /// Because of Conditional, calls to this method are removed from builds unless UNITY_EDITOR
        /// or DEVELOPMENT_BUILD is defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
        private static void LogInviteTrace(string message) => Debug.Log($"[PartyInviteTrace] {message}");
    }
}
