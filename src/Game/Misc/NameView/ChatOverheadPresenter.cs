/*
 * Temporarily replaces the info text with the latest chat message from the matching speaker, then
 * falls back to the speaker's trade title, or to empty text. Every ChatNetwork message is checked
 * against the speaker source. A match shows the formatted text and starts a 10-second real-time
 * delay that clears it. A request counter and a per-message cancellation source make sure only the
 * newest message's delay restores the label. While a chat message is visible, trade presentation
 * changes are ignored; they are applied once the message expires.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Chat;
using TMPro;
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Temporarily replaces the name label below a hero with a received chat message,
    /// then restores that label.
    /// </summary>
    public sealed class ChatOverheadPresenter : MonoBehaviour
    {
        /// <summary>
        /// Ten seconds, counted in real time, so time scale does not stretch it.
        /// </summary>
        private const int DISPLAY_DURATION_MS = 10000;

        private TMP_Text _infoText;
        private IChatSpeakerSource _speakerSource;
        private ITradeOverheadSource _tradeSource;
        private CancellationTokenSource _displayCancellation;
        private Color _defaultTextColor;
        /// <summary>
        /// Incremented for each shown message and on disable; a delay only restores the label if
        /// its captured id is still current.
        /// </summary>
        private int _displayRequestId;
        private bool _isChatMessageVisible;
        private bool _isTradeSourceSubscribed;

        /// <summary>
        /// Called right after AddComponent, whose OnEnable ran with no trade source yet, so the
        /// subscription and first refresh happen here. Any earlier trade source is unsubscribed
        /// first in case Initialize is called again.
        /// </summary>
        public void Initialize(TMP_Text infoText, IChatSpeakerSource speakerSource,
                               ITradeOverheadSource tradeSource)
        {
            UnsubscribeTradeSource();
            _infoText = infoText;
            _speakerSource = speakerSource;
            _tradeSource = tradeSource;
            _defaultTextColor =
                infoText != null ? infoText.color : Color.white;
            SubscribeTradeSource();
            RefreshTradePresentation();
        }

        private void OnEnable()
        {
            ChatNetwork.OnMessageReceived += HandleMessageReceived;
            SubscribeTradeSource();
            RefreshTradePresentation();
        }

        /// <summary>
        /// Disabling cancels the pending delay, invalidates its id and resets the info text to
        /// empty with the default color.
        /// </summary>
        private void OnDisable()
        {
            ChatNetwork.OnMessageReceived -= HandleMessageReceived;
            UnsubscribeTradeSource();
            CancelDisplayDelay();
            _displayRequestId++;
            _isChatMessageVisible = false;

            if (_infoText == null) return;
            _infoText.text = string.Empty;
            ApplyTextColor(_defaultTextColor);
        }

        private void HandleMessageReceived(ChatMessage message)
        {
            if (_infoText == null
                || _speakerSource == null
                || !_speakerSource.MatchesChatSpeaker(message.SenderHeroId, message.SenderName))
            {
                return;
            }

            // A new message cancels the previous delay, so only the latest message controls when
            // the label clears.
            CancelDisplayDelay();
            _isChatMessageVisible = true;
            _infoText.text = ChatOverheadTextFormatter.Format(message.Text);
            ApplyTextColor(_defaultTextColor);

            // Linked to the destroy token, so destroying the component also cancels the delay.
            CancellationTokenSource cancellation = CancellationTokenSource
                .CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            _displayCancellation = cancellation;
            int requestId = ++_displayRequestId;
            ClearAfterDelayAsync(requestId, cancellation).Forget();
        }

        private async UniTaskVoid ClearAfterDelayAsync(
            int requestId,
            CancellationTokenSource cancellation)
        {
            try
            {
                await UniTask.Delay(DISPLAY_DURATION_MS, DelayType.Realtime,
                    PlayerLoopTiming.Update, cancellation.Token);

                // A delay that finishes after a newer message or a disable sees a changed id and
                // leaves the label alone.
                if (requestId == _displayRequestId && _infoText != null)
                {
                    _isChatMessageVisible = false;
                    RefreshTradePresentation();
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // A newer message may already have replaced the field, so only this delay's own
                // source is cleared; that source is disposed in every outcome.
                if (ReferenceEquals(_displayCancellation, cancellation))
                    _displayCancellation = null;
                cancellation.Dispose();
            }
        }

        private void HandleTradePresentationChanged()
        {
            if (!_isChatMessageVisible)
                RefreshTradePresentation();
        }

        private void RefreshTradePresentation()
        {
            if (_infoText == null || _isChatMessageVisible)
                return;

            if (_tradeSource != null
                && _tradeSource.TryGetTradePresentation(out var tradeMode, out var tradeTitle)
                && TradeOverheadPresentation.TryResolve(tradeMode, tradeTitle,
                    out string text, out Color32 titleColor))
            {
                _infoText.text = text;
                ApplyTextColor(titleColor);
                return;
            }

            _infoText.text = string.Empty;
            ApplyTextColor(_defaultTextColor);
        }

        /// <summary>
        /// Keeps the text's current alpha so the distance fade set by the name view is not
        /// overwritten.
        /// </summary>
        private void ApplyTextColor(Color color)
        {
            if (_infoText == null) return;
            color.a = _infoText.color.a;
            _infoText.color = color;
        }

        /// <summary>
        /// Subscribes only while active and enabled and only once; the flag keeps OnEnable and
        /// Initialize from adding the handler twice.
        /// </summary>
        private void SubscribeTradeSource()
        {
            if (_isTradeSourceSubscribed || !isActiveAndEnabled || _tradeSource == null)
                return;
            _tradeSource.TradePresentationChanged += HandleTradePresentationChanged;
            _isTradeSourceSubscribed = true;
        }

        private void UnsubscribeTradeSource()
        {
            if (!_isTradeSourceSubscribed || _tradeSource == null)
                return;
            _tradeSource.TradePresentationChanged -= HandleTradePresentationChanged;
            _isTradeSourceSubscribed = false;
        }

        private void CancelDisplayDelay()
        {
            if (_displayCancellation == null) return;
            _displayCancellation.Cancel();
            _displayCancellation = null;
        }
    }
}
