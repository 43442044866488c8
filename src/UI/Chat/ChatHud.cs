/*
 * Connects the chat input field, the send button and the log to ChatNetwork. While enabled, it
 * listens for incoming messages, party loot, send rejections, Enter in the input and gestures on
 * the send button. Every send request goes through SendCurrentMessage, which parses the text into
 * a command and hands it to ChatNetwork.TrySend. ChatMessageInputField turns Enter into a send
 * request. ChatSendGestureRelay turns button clicks and presses into local, shout or whisper
 * requests, using counters to cancel pending delayed actions.
 */
using Client.VContainer;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Chat;
using NorroVel.Localizations;
using NorroVel.Tools;
using System;
using UI.Message;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace UI.Chat
{
	public sealed class ChatHud : MonoHelper, IAutoInjectable
	{
		[SerializeField] private ChatMessageInputField _messageInput;
		[SerializeField] private Button _sendButton;
		[SerializeField] private GLog _log;

		private ChatSendGestureRelay _sendGestureRelay;

		[Inject]
		private IChatRecipientSelection ChatRecipientSelection { get; set; }

		protected override void Awake()
		{
			base.Awake();

			// The relay is added to the button's object at runtime. Without a button there is no
			// relay, and the gesture subscriptions are skipped.
			if (_sendButton != null)
				_sendGestureRelay = _sendButton.gameObject.AddComponent<ChatSendGestureRelay>();
		}

		private void OnEnable()
		{
			ChatNetwork.OnMessageReceived += HandleMessageReceived;
			ChatNetwork.OnPartyLootReceived += HandlePartyLootReceived;
			ChatNetwork.OnSendRejected += HandleSendRejected;
			if (_sendGestureRelay != null)
			{
				_sendGestureRelay.OnLocalRequested += SendLocalMessage;
				_sendGestureRelay.OnShoutRequested += SendShoutMessage;
				_sendGestureRelay.OnWhisperRequested += SendWhisperMessage;
			}
			// Both the submit listener and OnSendRequested lead to a local send. OnDisable removes
			// each handler added here, so the static chat events stop reaching a disabled HUD.
			_messageInput?.onSubmit.AddListener(HandleSubmit);
			if (_messageInput != null)
				_messageInput.OnSendRequested += SendLocalMessage;
		}

		private void OnDisable()
		{
			ChatNetwork.OnMessageReceived -= HandleMessageReceived;
			ChatNetwork.OnPartyLootReceived -= HandlePartyLootReceived;
			ChatNetwork.OnSendRejected -= HandleSendRejected;
			if (_sendGestureRelay != null)
			{
				_sendGestureRelay.OnLocalRequested -= SendLocalMessage;
				_sendGestureRelay.OnShoutRequested -= SendShoutMessage;
				_sendGestureRelay.OnWhisperRequested -= SendWhisperMessage;
			}
			_messageInput?.onSubmit.RemoveListener(HandleSubmit);
			if (_messageInput != null)
				_messageInput.OnSendRequested -= SendLocalMessage;
		}

		/// <summary>
		/// The submitted string is ignored; SendCurrentMessage reads the field's current text
		/// instead.
		/// </summary>
		private void HandleSubmit(string _) => SendLocalMessage();
		private void SendLocalMessage() => SendCurrentMessage(ChatChannel.Local, string.Empty);

		private void SendShoutMessage() => SendCurrentMessage(ChatChannel.Shout, string.Empty);

		private void SendWhisperMessage()
		{
			var recipient = string.Empty;
			// With no selection service, the recipient stays empty. The parsed command is checked
			// for a missing recipient below.
			ChatRecipientSelection?.TryGetSelected(out recipient);
			SendCurrentMessage(ChatChannel.Whisper, recipient);
		}

		private void SendCurrentMessage(ChatChannel channel, string recipient)
		{
			if (_messageInput == null)
				return;
			if (string.IsNullOrWhiteSpace(_messageInput.text))
				return;
			// The checks below use the parsed command's channel and recipient, not the arguments
			// passed in.
			if (!ChatCommandParser.TryParse(_messageInput.text, channel, recipient, out var command))
			{
				ShowFeedback(LockitKey.chat_command_format.Translate());
				return;
			}
			// A whisper needs a recipient, and a missing one is caught here before any network
			// call.
			if (command.Channel == ChatChannel.Whisper && string.IsNullOrEmpty(command.RecipientName))
			{
				ShowFeedback(LockitKey.chat_whisper_recipient_required.Translate());
				return;
			}
			// Rejections reported later come through OnSendRejected and show the same translated
			// messages.
			if (!ChatNetwork.TrySend(command.Channel, command.Text, command.RecipientName, out var reason))
			{
				ShowFeedback(GetRejectionMessage(reason));
				return;
			}
			// The input is cleared only after a successful send, so rejected text stays for
			// editing, and focus returns to the field.
			_messageInput.text = string.Empty;
			_messageInput.ActivateInputField();
		}

		/// <summary>
		/// Party messages go to the party log and every other channel goes to the chat log, each
		/// coloured by its channel.
		/// </summary>
		private void HandleMessageReceived(ChatMessage message)
		{
			if (_log == null)
				return;
			_log.AddPublicMessages(
				message.Channel == ChatChannel.Party ? GLogMessageType.Party : GLogMessageType.Chat,
				FormatMessage(message),
				ResolveColor(message.Channel));
		}

		private void HandlePartyLootReceived(PartyLootMessage message)
		{
			_log?.AddPublicMessages(
				GLogMessageType.Party,
				FormatPartyLootMessage(message),
				ResolveColor(ChatChannel.Party));
		}

		private static string FormatPartyLootMessage(PartyLootMessage message)
		{
			// An item with no translation falls back to the unknown-item text. The picker and item
			// names are escaped before formatting.
			var itemName = LocalizationManager.TranslateKey($"item_{message.ItemId}_name", true);
			if (string.IsNullOrWhiteSpace(itemName))
				itemName = LockitKey.chat_unknown_item.Translate();
			return string.Format(
				LockitKey.chat_party_loot.Translate(),
				EscapeRichText(message.PickerName),
				EscapeRichText(itemName),
				message.Amount);
		}

		private void HandleSendRejected(uint _, ChatRejectReason reason) => ShowFeedback(GetRejectionMessage(reason));
		/// <summary>
		/// Local feedback is escaped and shown in orange.
		/// </summary>
		private void ShowFeedback(string message) => _log?.AddMessages(
			GLogMessageType.Chat,
			EscapeRichText(message),
			new Color(1f, 0.72f, 0.25f));

		private static string FormatMessage(ChatMessage message)
		{
			var sender = EscapeRichText(message.SenderName);
			var recipient = EscapeRichText(message.RecipientName);
			var text = EscapeRichText(message.Text);
			// System messages show only their text. Whispers include the sender and recipient, and
			// the other channels show the sender and text.
			return message.Channel switch
			{
				ChatChannel.Whisper => string.Format(LockitKey.chat_whisper_format.Translate(), sender, recipient, text),
				ChatChannel.System => text,
				_ => string.Format(LockitKey.chat_message_format.Translate(), sender, text),
			};
		}

		private static string EscapeRichText(string value)
		{
			if (string.IsNullOrEmpty(value))
				return string.Empty;
			// Angle brackets are swapped for their fullwidth lookalikes, so names and text cannot
			// form rich-text tags in the log. A null or empty value gives an empty string.
			return value.Replace('<', '＜').Replace('>', '＞');
		}

		private static Color ResolveColor(ChatChannel channel) => channel switch
		{
			ChatChannel.Shout => new(1f, 0.58f, 0.12f),
			ChatChannel.Party => new(0.35f, 0.85f, 1f),
			ChatChannel.Whisper => new(1f, 0.45f, 0.78f),
			ChatChannel.System => new(1f, 0.85f, 0.25f),
			_ => Color.white,
		};

		/// <summary>
		/// Any reason not listed here maps to the generic send-failed text.
		/// </summary>
		private static string GetRejectionMessage(ChatRejectReason reason) => (reason switch
		{
			ChatRejectReason.RateLimited => LockitKey.chat_rate_limited,
			ChatRejectReason.DuplicateRequest => LockitKey.chat_duplicate_request,
			ChatRejectReason.MessageTooLong => LockitKey.chat_message_too_long,
			ChatRejectReason.InvalidText => LockitKey.chat_invalid_text,
			ChatRejectReason.MissingLocation => LockitKey.chat_missing_location,
			ChatRejectReason.NotInParty => LockitKey.chat_not_in_party,
			ChatRejectReason.RecipientNotFound => LockitKey.chat_recipient_not_found,
			ChatRejectReason.TooManyRecipients => LockitKey.chat_too_many_recipients,
			ChatRejectReason.ServiceUnavailable => LockitKey.chat_service_unavailable,
			_ => LockitKey.chat_send_failed,
		}).Translate();
	}

	/// <summary>
	/// This input field sends on Enter and inserts a line break only for the vertical tab
	/// character.
	/// </summary>
	public sealed class ChatMessageInputField : TMPro.TMP_InputField
	{
		public event Action OnSendRequested;

		protected override bool IsValidChar(char value)
		{
			// The vertical tab is accepted even where the base field would reject it, so it can
			// reach Append and become a line break.
			return value == '\v' || base.IsValidChar(value);
		}

		protected override void Append(char value)
		{
			var vertical = value == '\v';
			if (vertical)
				value = '\n';
			// A newline that did not come from a vertical tab sends the message when Return or
			// keypad Enter went down this frame and no IME composition is in progress. During
			// composition it falls through and is kept as text.
			if (value == '\n' && !vertical)
			{
				if (Input.GetKeyDown(KeyCode.Return)
					|| Input.GetKeyDown(KeyCode.KeypadEnter))
				{
					if (string.IsNullOrEmpty(Input.compositionString))
					{
						OnSendRequested?.Invoke();
						return;
					}
				}
			}

			// At most one newline is allowed: if the text already contains one, any further
			// newline, converted or not, is dropped.
			if (value == '\n' && text.IndexOf('\n') >= 0)
				return;
			base.Append(value);
		}
	}

	/// <summary>
	/// A single click fires a local send after a 300 ms wait, a double click fires a shout, and
	/// holding for 600 ms fires a whisper.
	/// </summary>
	public sealed class ChatSendGestureRelay : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
	{
		private const int DOUBLE_CLICK_DELAY_MS = 300;
		private const int LONG_PRESS_DELAY_MS = 600;

		public event Action OnLocalRequested;
		public event Action OnShoutRequested;
		public event Action OnWhisperRequested;

		/// <summary>
		/// The counters act as tokens. Each delayed task keeps the value from when it started and
		/// does nothing if the counter has moved on, so bumping a counter cancels the pending
		/// action.
		/// </summary>
		private int _clickRequestId;
		private int _pressRequestId;
		private bool _isPointerDown;
		private bool _longPressConsumed;

		public void OnPointerDown(PointerEventData eventData)
		{
			_isPointerDown = true;
			_longPressConsumed = false;
			var requestId = ++_pressRequestId;
			ObserveLongPressAsync(requestId, this.GetCancellationTokenOnDestroy()).Forget();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			_isPointerDown = false;
			// Releasing or leaving the button bumps the press counter, which cancels the
			// long-press wait.
			_pressRequestId++;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_isPointerDown = false;
			_pressRequestId++;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// A click still arrives when a long press is released, and it is swallowed here once.
			if (_longPressConsumed)
			{
				_longPressConsumed = false;
				_clickRequestId++;
				return;
			}
			// For example, a first click at 0 ms starts a wait with id 1. The second click has
			// clickCount 2, bumps the id to 2 and fires the shout at once. The first wait then
			// ends at 300 ms with 1 != 2 and sends nothing.
			if (eventData.clickCount >= 2)
			{
				_clickRequestId++;
				OnShoutRequested?.Invoke();
				return;
			}

			var requestId = ++_clickRequestId;
			ResolveSingleClickAsync(requestId, this.GetCancellationTokenOnDestroy()).Forget();
		}

		/// <summary>
		/// Disabling resets the press state and invalidates both pending waits.
		/// </summary>
		private void OnDisable()
		{
			_isPointerDown = false;
			_pressRequestId++;
			_clickRequestId++;
			_longPressConsumed = false;
		}

		private async UniTaskVoid ObserveLongPressAsync(int requestId, System.Threading.CancellationToken token)
		{
			// Destroying the object cancels the token, and the resulting exception is caught so
			// the task ends quietly.
			try
			{
				// Unscaled time keeps the delay running when the game's time scale is changed or
				// set to zero.
				await UniTask.Delay(LONG_PRESS_DELAY_MS, DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, token);
				// This fires only if the pointer is still down on the same press and the object
				// still exists. It marks the press as consumed and bumps the click counter, so the
				// click raised on release does nothing.
				if (!_isPointerDown || requestId != _pressRequestId || !this)
					return;
				_longPressConsumed = true;
				_clickRequestId++;
				OnWhisperRequested?.Invoke();
			}
			catch (OperationCanceledException)
			{
			}
		}

		private async UniTaskVoid ResolveSingleClickAsync(int requestId, System.Threading.CancellationToken token)
		{
			try
			{
				await UniTask.Delay(DOUBLE_CLICK_DELAY_MS, DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, token);
				// A later click, a long press or a disable changes the counter and suppresses this
				// local send.
				if (requestId != _clickRequestId || !this)
					return;
				OnLocalRequested?.Invoke();
			}
			catch (OperationCanceledException)
			{
			}
		}
	}
}
