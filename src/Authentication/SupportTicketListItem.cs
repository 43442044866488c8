/*
 * Fills one support-list row from a SupportTicketSummary. Each label is a localized prefix
 * followed by a value, and the category and status strings pick localized text and sprites.
 * Clicking the row hands the same ticket to the supplied callback. Set can be called again on a
 * reused row, replacing its text, sprites and click callback.
 */
using NorroVel.Localizations;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Authentication
{
    /// <summary>
    /// Represents a single ticket row in the support list.
    /// </summary>
    public sealed class SupportTicketListItem : MonoBehaviour
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private TMP_Text _subjectLabel;
        [SerializeField]
        private TMP_Text _categoryLabel;
        [SerializeField]
        private TMP_Text _statusLabel;
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [Header("Type Icon")]
        [SerializeField]
        private Image _icon;
        /// <summary>
        /// Type icons by position: 0 for bug, 1 for report, 2 for payment and 3 for every other
        /// category, so the list needs four entries.
        /// </summary>
        [SerializeField]
        private List<Sprite> _icons;

        [Header("Status Icon")]
        [SerializeField]
        private Image _iconStatus;
        [SerializeField]
        private Sprite _openIcon;
        [SerializeField]
        private Sprite _newIcon;
        [SerializeField]
        private Sprite _closeIcon;

        internal void Set(SupportTicketSummary ticket, System.Action<SupportTicketSummary> onClick)
        {
            _subjectLabel.text = $"{LockitKey.support_ticket_subject.Translate()}{ticket.Subject}";
            _categoryLabel.text = $"{LockitKey.support_ticket_type.Translate()}{Category(ticket.Category)}";
            // Only "closed" gives the closed text; every other status, including
            // "waiting_for_player", reads as open. The status icon has a separate sprite for that
            // case.
            _statusLabel.text = $"{LockitKey.support_ticket_status.Translate()}" +
                (ticket.Status == "closed" ?
                LockitKey.support_ticket_status_close.Translate() :
                LockitKey.support_ticket_status_open.Translate());
            // Old listeners are cleared first so a reused row never fires a previous ticket's
            // callback.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => onClick(ticket));
            _icon.sprite = GetIcon(ticket.Category);
            _iconStatus.sprite = GetStatusIcon(ticket.Status);
        }

        private static string Category(string value)
        {
            // Unknown or null categories show as a question.
            return value switch
            {
                "bug" => LockitKey.support_ticket_type_bug.Translate(),
                "report" => LockitKey.support_ticket_type_report.Translate(),
                "payment" => LockitKey.support_ticket_type_payment.Translate(),
                _ => LockitKey.support_ticket_type_question.Translate(),
            };
        }

        private Sprite GetIcon(string value)
        {
            // With fewer than four sprites, the first category whose index is missing throws
            // ArgumentOutOfRangeException.
            return value switch
            {
                "bug" => _icons[0],
                "report" => _icons[1],
                "payment" => _icons[2],
                _ => _icons[3],
            };
        }

        private Sprite GetStatusIcon(string value)
        {
            // Matches are exact and case-sensitive; anything unmatched, including null, uses the
            // open icon.
            return value switch
            {
                "closed" => _closeIcon,
                "waiting_for_player" => _newIcon,
                _ => _openIcon
            };
        }
    }
}
