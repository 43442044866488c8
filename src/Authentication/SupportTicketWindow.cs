/*
 * Drives a three-panel support ticket screen (a ticket list, a create form and a conversation
 * view), with only one panel active at a time. Button handlers check their input and start
 * fire-and-forget requests through SubmitAsync. SubmitAsync sets a shared busy flag, and the list,
 * create, reply and navigation handlers check it first, so clicks made while a request runs are
 * ignored. Each request awaits the service given to Configure, then rebuilds the list or the
 * conversation from the result. Progress, success or a mapped error key goes to a single status
 * label. Configure must run before the window opens, and OnStartShow returns to the list and
 * reloads it each time.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using NorroVel.Localizations;
using NorroVel.Windows;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Authentication
{
    /// <summary>
    /// Lists the player's support tickets, creates new ones and shows a ticket's conversation
    /// with a reply box.
    /// </summary>
    public sealed class SupportTicketWindow : BaseWindow
    {
        /// <summary>
        /// These category values are passed unchanged to CreateTicketAsync. GetCategoryLabel maps
        /// each one to its translated label and treats any other value as question.
        /// </summary>
        private const string CATEGORY_BUG = "bug";
        private const string CATEGORY_REPORT = "report";
        private const string CATEGORY_PAYMENT = "payment";
        private const string CATEGORY_QUESTION = "question";

        [Header("List")]
        [SerializeField]
        private GameObject _panelList;
        [SerializeField]
        private Transform _ticketsRoot;
        [SerializeField]
        private SupportTicketListItem _ticketPrefab;
        [SerializeField]
        private TMP_Text _emptyListLabel;
        [SerializeField]
        private Button _refreshButton;
        [SerializeField]
        private Button _newTicketButton;

        [Header("Create")]
        [SerializeField]
        private GameObject _panelCreate;
        [SerializeField]
        private Button _bugTypeButton;
        [SerializeField]
        private Button _reportTypeButton;
        [SerializeField]
        private Button _paymentTypeButton;
        [SerializeField]
        private Button _questionTypeButton;
        [SerializeField]
        private TMP_Text _typeLabel;
        [SerializeField]
        private TMP_InputField _subjectInput;
        [SerializeField]
        private TMP_InputField _messageInput;
        [SerializeField]
        private Button _createButton;
        [SerializeField]
        private Button _cancelCreateButton;

        [Header("Conversation")]
        [SerializeField]
        private GameObject _panelConversation;
        [SerializeField]
        private TMP_Text _conversationSubjectLabel;
        [SerializeField]
        private Transform _messagesRoot;
        [SerializeField]
        private SupportTicketMessageView _messagePrefab;
        [SerializeField]
        private TMP_InputField _replyInput;
        [SerializeField]
        private Button _replyButton;
        [SerializeField]
        private Button _backToListButton;

        [SerializeField]
        private TMP_Text _statusLabel;

        /// <summary>
        /// These hold the instances made from the prefabs, so that ClearTickets and ClearMessages
        /// can destroy exactly the rows this window created before a rebuild.
        /// </summary>
        private readonly List<SupportTicketListItem> _ticketItems = new List<SupportTicketListItem>();
        private readonly List<SupportTicketMessageView> _messageViews = new List<SupportTicketMessageView>();
        /// <summary>
        /// This is null until Configure runs. A request made before that throws inside SubmitAsync
        /// and shows that action's error.
        /// </summary>
        private SupportTicketService _service;
        /// <summary>
        /// Holds the category for the next created ticket. It is reset to question whenever the
        /// create panel opens.
        /// </summary>
        private string _category = CATEGORY_QUESTION;
        /// <summary>
        /// Holds the id of the ticket shown in the conversation panel, and OnReplyClicked sends
        /// replies to it. ShowListPanel sets it to 0, meaning no open conversation; only
        /// ShowConversation sets a real id.
        /// </summary>
        private int _openTicketId;
        /// <summary>
        /// True from the start of SubmitAsync until its finally block. Guarded handlers return
        /// early while it is set.
        /// </summary>
        private bool _isSubmitting;

        public override void InitializeWindow(WindowsManager manager)
        {
            base.InitializeWindow(manager);
            // Named method groups so OnDestroy can remove exactly these listeners.
            _refreshButton.onClick.AddListener(OnRefreshClicked);
            // ShowCreatePanel is wired directly and does its own busy check.
            _newTicketButton.onClick.AddListener(ShowCreatePanel);
            _bugTypeButton.onClick.AddListener(OnBugTypeClicked);
            _reportTypeButton.onClick.AddListener(OnReportTypeClicked);
            _paymentTypeButton.onClick.AddListener(OnPaymentTypeClicked);
            _questionTypeButton.onClick.AddListener(OnQuestionTypeClicked);
            _createButton.onClick.AddListener(OnCreateClicked);
            // Cancel on the create form and Back in the conversation share one handler. Both
            // return to the list and reload it.
            _cancelCreateButton.onClick.AddListener(OnBackToListClicked);
            _replyButton.onClick.AddListener(OnReplyClicked);
            _backToListButton.onClick.AddListener(OnBackToListClicked);
        }

        /// <summary>
        /// Sets the service the window talks to; called before every open.
        /// </summary>
        internal void Configure(SupportTicketService service)
        {
            _service = service;
        }

        /// <summary>
        /// Every open starts on the ticket list and reloads it.
        /// </summary>
        public override void OnStartShow()
        {
            base.OnStartShow();
            SetPlaceholder(_subjectInput, LockitKey.support_ticket_placeholder_subject);
            SetPlaceholder(_messageInput, LockitKey.support_ticket_placeholder_message);
            SetPlaceholder(_replyInput, LockitKey.support_ticket_placeholder_reply);
            // The list panel is shown before the load starts, so the previous rows stay visible
            // until SetTickets replaces them.
            ShowListPanel();
            LoadListAsync().Forget();
        }

        private void OnRefreshClicked()
        {
            // Ignored while a request runs, so a second list load cannot start on top of the
            // current request.
            if (_isSubmitting)
            {
                return;
            }

            LoadListAsync().Forget();
        }

        private void OnBackToListClicked()
        {
            if (_isSubmitting)
            {
                return;
            }

            ShowListPanel();
            LoadListAsync().Forget();
        }

        private void OnBugTypeClicked()
        {
            SelectCategory(CATEGORY_BUG);
        }

        private void OnReportTypeClicked()
        {
            SelectCategory(CATEGORY_REPORT);
        }

        private void OnPaymentTypeClicked()
        {
            SelectCategory(CATEGORY_PAYMENT);
        }

        private void OnQuestionTypeClicked()
        {
            SelectCategory(CATEGORY_QUESTION);
        }

        private void OnTicketClicked(SupportTicketSummary ticket)
        {
            if (_isSubmitting)
            {
                return;
            }

            // Only the id is taken from the summary. The conversation content comes from a fresh
            // LoadTicketAsync call.
            LoadConversationAsync(ticket.Id).Forget();
        }

        private void OnCreateClicked()
        {
            if (_isSubmitting)
            {
                return;
            }

            // Subject and message are both required; whitespace alone counts as empty.
            if (string.IsNullOrWhiteSpace(_subjectInput.text) || string.IsNullOrWhiteSpace(_messageInput.text))
            {
                ShowStatus(LockitKey.support_ticket_error_empty_ticket);
                return;
            }

            // The trimmed text is sent, so "  Hi  " goes out as "Hi". The category is whatever
            // SelectCategory last stored.
            CreateTicketAsync(_category, _subjectInput.text.Trim(), _messageInput.text.Trim()).Forget();
        }

        private void OnReplyClicked()
        {
            if (_isSubmitting)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(_replyInput.text))
            {
                ShowStatus(LockitKey.support_ticket_error_empty_reply);
                return;
            }

            // The reply goes to the id that ShowConversation last stored, which is the ticket
            // currently on screen.
            ReplyAsync(_openTicketId, _replyInput.text.Trim()).Forget();
        }

        private UniTaskVoid LoadListAsync()
        {
            // The loading text is written before the request starts. Success or failure later
            // overwrites it.
            ShowStatus(LockitKey.support_ticket_status_loading_list);
            return SubmitAsync(async () =>
            {
                SupportTicketListResult result = await _service.LoadTicketsAsync();
                // A missing list shows the same as an empty one.
                SetTickets(result?.Tickets ?? Array.Empty<SupportTicketSummary>());
                ShowStatus(LockitKey.support_ticket_status_list_loaded);
            }, LockitKey.support_ticket_error_load_list);
        }

        private UniTaskVoid LoadConversationAsync(int ticketId)
        {
            ShowStatus(LockitKey.support_ticket_status_loading_conversation);
            return SubmitAsync(async () =>
            {
                SupportTicketResult result = await _service.LoadTicketAsync(ticketId);
                // ShowConversation dereferences result.Ticket, so a null result throws here.
                // SubmitAsync then shows error_load_conversation instead of the opened status.
                ShowConversation(result);
                ShowStatus(LockitKey.support_ticket_status_conversation_opened);
            }, LockitKey.support_ticket_error_load_conversation);
        }

        private UniTaskVoid CreateTicketAsync(string category, string subject, string message)
        {
            // No loading status is written first, so the label keeps its previous text until the
            // call ends.
            return SubmitAsync(async () =>
            {
                // The new ticket opens straight into its conversation.
                SupportTicketResult result = await _service.CreateTicketAsync(category, subject, message);
                ShowConversation(result);
                ShowStatus(LockitKey.support_ticket_status_ticket_created);
            }, LockitKey.support_ticket_error_create);
        }

        private UniTaskVoid ReplyAsync(int ticketId, string message)
        {
            return SubmitAsync(async () =>
            {
                SupportTicketResult result = await _service.ReplyAsync(ticketId, message);
                // The typed reply is kept on failure so the player can send it again.
                _replyInput.text = string.Empty;
                ShowConversation(result);
                ShowStatus(LockitKey.support_ticket_status_reply_sent);
            }, LockitKey.support_ticket_error_reply);
        }

        /// <summary>
        /// Runs one request to the support service; other actions are refused meanwhile, and a
        /// failure shows its error (or the action's own one) in the status line.
        /// </summary>
        private async UniTaskVoid SubmitAsync(Func<UniTask> request, LockitKey errorKey)
        {
            // Set before the first await, so the flag is already true when the handler's Forget
            // call returns, and a second click in the same frame is refused.
            _isSubmitting = true;
            try
            {
                await request();
            }
            catch (Exception exception)
            {
                // The full exception goes to the log, while the player sees only a translated key.
                Debug.LogException(exception);
                // Status-code mapping is tried first. For example, a 429 on a reply shows
                // support_ticket_error_rate_limited, while a 500 shows support_ticket_error_reply.
                ShowStatus(GetErrorKey(exception, errorKey));
            }
            finally
            {
                // Cleared in finally, so a failed request does not leave the handlers locked.
                _isSubmitting = false;
            }
        }

        /// <summary>
        /// 401 means the session is gone, 403 that the player may not use support, and 429 that
        /// requests come too often; anything else shows the action's own error.
        /// </summary>
        private static LockitKey GetErrorKey(Exception exception, LockitKey fallback)
        {
            // Any exception that is not an AuthApiException, such as a null reference, goes
            // straight to the fallback key.
            if (exception is AuthApiException apiException)
            {
                switch (apiException.StatusCode)
                {
                    case 401:
                        return LockitKey.support_ticket_error_unauthorized;
                    case 403:
                        return LockitKey.support_ticket_error_blocked;
                    case 429:
                        return LockitKey.support_ticket_error_rate_limited;
                }
            }

            return fallback;
        }

        private void ShowListPanel()
        {
            _panelList.SetActive(true);
            _panelCreate.SetActive(false);
            _panelConversation.SetActive(false);
            _openTicketId = 0;
        }

        private void ShowCreatePanel()
        {
            if (_isSubmitting)
            {
                return;
            }

            _panelList.SetActive(false);
            _panelCreate.SetActive(true);
            _panelConversation.SetActive(false);
            // A new ticket starts blank with the question category.
            _subjectInput.text = string.Empty;
            _messageInput.text = string.Empty;
            SelectCategory(CATEGORY_QUESTION);
            // The status label is emptied directly rather than through a key, so an earlier list
            // error does not appear on the fresh form.
            _statusLabel.text = string.Empty;
        }

        private void ShowConversation(SupportTicketResult result)
        {
            _panelList.SetActive(false);
            _panelCreate.SetActive(false);
            _panelConversation.SetActive(true);
            // The id and subject come from the response, so a newly created ticket gets the id the
            // service assigned.
            _openTicketId = result.Ticket.Id;
            _conversationSubjectLabel.text = result.Ticket.Subject;

            // Old message views are destroyed before new ones are built, so reloading the same
            // ticket never duplicates messages.
            ClearMessages();
            // A null Messages array renders as an empty thread instead of throwing.
            foreach (SupportTicketMessage message in result.Messages ?? Array.Empty<SupportTicketMessage>())
            {
                // Views are created in array order under _messagesRoot, so the order the service
                // returns is the order on screen.
                SupportTicketMessageView view = Instantiate(_messagePrefab, _messagesRoot);
                view.Set(message);
                _messageViews.Add(view);
            }
        }

        private void SetTickets(SupportTicketSummary[] tickets)
        {
            ClearTickets();
            foreach (SupportTicketSummary ticket in tickets)
            {
                SupportTicketListItem item = Instantiate(_ticketPrefab, _ticketsRoot);
                // Each row gets OnTicketClicked as its callback, and that handler ignores clicks
                // while a request runs.
                item.Set(ticket, OnTicketClicked);
                _ticketItems.Add(item);
            }

            // The label text is set on every rebuild but shown only when there are no tickets.
            // With 3 tickets, 3 rows are made and the label is hidden.
            _emptyListLabel.text = LockitKey.support_ticket_empty_list.Translate();
            _emptyListLabel.gameObject.SetActive(tickets.Length == 0);
        }

        private void SelectCategory(string category)
        {
            _category = category;
            // No separator is inserted, so the support_ticket_type translation must carry its own
            // spacing. For bug, the label is that text followed directly by the
            // support_ticket_type_bug text.
            _typeLabel.text = $"{LockitKey.support_ticket_type.Translate()}{GetCategoryLabel(category)}";
        }

        private static string GetCategoryLabel(string category)
        {
            return category switch
            {
                CATEGORY_BUG => LockitKey.support_ticket_type_bug.Translate(),
                CATEGORY_REPORT => LockitKey.support_ticket_type_report.Translate(),
                CATEGORY_PAYMENT => LockitKey.support_ticket_type_payment.Translate(),
                _ => LockitKey.support_ticket_type_question.Translate(),
            };
        }

        private void ClearTickets()
        {
            foreach (SupportTicketListItem item in _ticketItems)
            {
                // Unity's Destroy removes the object at the end of the frame. Clearing the list
                // afterwards stops the next rebuild from destroying the same items again.
                Destroy(item.gameObject);
            }

            _ticketItems.Clear();
        }

        private void ClearMessages()
        {
            foreach (SupportTicketMessageView view in _messageViews)
            {
                Destroy(view.gameObject);
            }

            _messageViews.Clear();
        }

        private void ShowStatus(LockitKey key)
        {
            // The key is translated when the status is written, and the label keeps that text
            // until another status replaces it.
            _statusLabel.text = key.Translate();
        }

        private static void SetPlaceholder(TMP_InputField input, LockitKey key)
        {
            // Only a TMP_Text placeholder is replaced; any other graphic keeps its own content.
            if (input.placeholder is TMP_Text placeholder)
            {
                placeholder.text = key.Translate();
            }
        }

        private void OnDestroy()
        {
            // Each removal is guarded because Unity treats a missing or already destroyed button
            // as null.
            if (_refreshButton != null) { _refreshButton.onClick.RemoveListener(OnRefreshClicked); }
            if (_newTicketButton != null) { _newTicketButton.onClick.RemoveListener(ShowCreatePanel); }
            if (_bugTypeButton != null) { _bugTypeButton.onClick.RemoveListener(OnBugTypeClicked); }
            if (_reportTypeButton != null) { _reportTypeButton.onClick.RemoveListener(OnReportTypeClicked); }
            if (_paymentTypeButton != null) { _paymentTypeButton.onClick.RemoveListener(OnPaymentTypeClicked); }
            if (_questionTypeButton != null) { _questionTypeButton.onClick.RemoveListener(OnQuestionTypeClicked); }
            if (_createButton != null) { _createButton.onClick.RemoveListener(OnCreateClicked); }
            if (_cancelCreateButton != null) { _cancelCreateButton.onClick.RemoveListener(OnBackToListClicked); }
            if (_replyButton != null) { _replyButton.onClick.RemoveListener(OnReplyClicked); }
            if (_backToListButton != null) { _backToListButton.onClick.RemoveListener(OnBackToListClicked); }
        }
    }
}
