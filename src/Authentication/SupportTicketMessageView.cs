/*
 * Fills one conversation message: the author type picks a localized author name and a color, and
 * the message text is shown as it is.
 */
using NorroVel.Localizations;
using TMPro;
using UnityEngine;

namespace Authentication
{
    /// <summary>
    /// Shows a single support conversation message with its author.
    /// </summary>
    public sealed class SupportTicketMessageView : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _authorLabel;
        [SerializeField]
        private TMP_Text _messageLabel;
        [SerializeField]
        private Color _playerAuthorColor;
        [SerializeField]
        private Color _operatorAuthorColor;

        internal void Set(SupportTicketMessage message)
        {
            // Only the exact string "operator" counts as support; any other value, including null,
            // shows as the player with the player color.
            bool isOperator = message.AuthorType == "operator";
            _authorLabel.text = isOperator ? LockitKey.support_ticket_author_support.Translate() : LockitKey.support_ticket_author_player.Translate();
            _authorLabel.color = isOperator ? _operatorAuthorColor : _playerAuthorColor;
            _messageLabel.text = message.Message;
        }
    }
}
