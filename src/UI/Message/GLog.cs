using System;
using System.Collections.Generic;
using Game;
using NorroVel.Localizations;
using PurrNet;
using TMPro;
using UI.Message;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Message
{
    /// <summary>
    /// Журнал сообщений.
    /// </summary>
    public class GLog : Client.VContainer.MonoHelper, NorroVel.Tools.IAutoInjectable
    {
        /// <summary>
        /// Singleton set in Awake; the last GLog to wake wins, and callers use GLog.I?. because it
        /// is null before any instance wakes.
        /// </summary>
        public static GLog I;
        
        [SerializeField] VerticalLayoutGroup _grid;
        [SerializeField] ScrollRect _scroll;
        [SerializeField] TMP_Text _logText;
        [SerializeField] GLogMessageType _enabledMessageTypes = GLogMessageType.All;
        
        /// <summary>
        /// Holds at most MaxLines formatted lines; the oldest line is dropped first when a new one
        /// pushes the count over.
        /// </summary>
        readonly Queue<string> _logLines = new();
        const int MaxLines = 30;

        protected override void Awake()
        {
            base.Awake();
            I = this;
        }
        #region message_it_game

        /// <summary>
        /// Добавляет сообщение в журнал сообщений.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="param">Параметры для вставки в текст.</param>
        /// <param name="color">Цвет вставленного параметра.</param>
        public void AddMessages(string message, List<object> param, Color color)
        {
            AddMessages(GLogMessageType.System, message, param, color);
        }

        /// <summary>
        /// Routes through AddPersonalMessages with the local hero, so with a network running
        /// nothing is written until that hero is spawned and owned.
        /// </summary>
        public void AddMessages(GLogMessageType type, string message, List<object> param, Color color)
        {
            AddPersonalMessages(GameManager.I?.PlayerStatus?.HeroIdentity, type, message, param, color);
        }

        /// <summary>
        /// Placeholders {0}, {1}… are replaced in index order, each wrapped in the same color tag;
        /// text outside placeholders keeps the default color. Example: "Got {0} x{1}" with
        /// ["Sword", 3] gives "Got &lt;color=#RRGGBB&gt;Sword&lt;/color&gt;
        /// x&lt;color=#RRGGBB&gt;3&lt;/color&gt;".
        /// </summary>
        void WriteMessage(GLogMessageType type, string message, List<object> param, Color color)
        {
            if (IsDedicatedServerRuntime)
            {
                return;
            }

            if (!IsMessageTypeEnabled(type))
            {
                return;
            }

            // Alpha is dropped, so a transparent color still renders opaque.
            string htmlColor = ColorUtility.ToHtmlStringRGB(color);

            if (param != null)
            {
                for (int i = 0; i < param.Count; i++)
                {
                    string formattedString =
                        $"<color=#{htmlColor}>{param[i]}</color>";
                    // A placeholder with no matching parameter stays in the text literally; extra
                    // parameters are ignored.
                    message = message.Replace($"{{{i}}}", formattedString);
                }
            }

            UpdateLog(message);
        }

        #endregion
        #region message_it_server

        /// <summary>
        /// Добавляет сообщение в журнал сообщений.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="color">Цвет сообщения.</param>
        public void AddMessages(string message, Color color = default)
        {
            AddMessages(GLogMessageType.System, message, color);
        }

        public void AddMessages(GLogMessageType type, string message, Color color = default)
        {
            AddPersonalMessages(GameManager.I?.PlayerStatus?.HeroIdentity, type, message, color);
        }

        /// <summary>
        /// With the default color (0,0,0,0) the whole message is tagged black, because RGB ignores
        /// alpha.
        /// </summary>
        void WriteMessage(GLogMessageType type, string message, Color color)
        {
            if (IsDedicatedServerRuntime)
            {
                return;
            }

            if (!IsMessageTypeEnabled(type))
            {
                return;
            }

            string htmlColor = ColorUtility.ToHtmlStringRGB(color);
            message = $"<color=#" + htmlColor + ">" + message + "</color>";

            UpdateLog(message);
        }

        #endregion

        #region Personal_Message

        /// <summary>
        /// Добавляет сообщение для конкретного игрока
        /// </summary>
        public void AddPersonalMessages(NetworkIdentity recipient, GLogMessageType type, string message, List<object> param, Color color)
        {
            if (CanReceivePersonalMessage(recipient))
            {
                WriteMessage(type, message, param, color);
            }
        }

        public void AddPersonalMessages(NetworkIdentity recipient, GLogMessageType type, string message, Color color = default)
        {
            if (CanReceivePersonalMessage(recipient))
            {
                WriteMessage(type, message, color);
            }
        }

        /// <summary>
        /// Проверяет, стоит ли писать personal-сообщение в lite/client окружении.
        /// На выделенном сервере сообщение не выводится.
        /// </summary>
        public static bool CanReceivePersonalMessage(NetworkIdentity recipient)
        {
            if (IsDedicatedServerRuntime)
            {
                return false;
            }

            if (NetworkManager.main == null)
            {
                return true;
            }

            return NetworkManager.main.isClient &&
                   recipient != null &&
                   recipient.isSpawned &&
                   recipient.isOwner;
        }

        /// <summary>
        /// Публичные сообщения (чат, PvP, группа) выводятся без проверки получателя.
        /// </summary>
        public void AddPublicMessages(GLogMessageType type, string message, List<object> param, Color color)
        {
            if (type is GLogMessageType.Chat or GLogMessageType.PvP or GLogMessageType.Party)
            {
                WriteMessage(type, message, param, color);
            }
        }

        public void AddPublicMessages(GLogMessageType type, string message, Color color = default)
        {
            if (type is GLogMessageType.Chat or GLogMessageType.PvP or GLogMessageType.Party)
            {
                WriteMessage(type, message, color);
            }
        }

        /// <summary>
        /// None is always shown, even when the mask is cleared; All (~0) enables every bit,
        /// including flags added later.
        /// </summary>
        public bool IsMessageTypeEnabled(GLogMessageType type)
        {
            return type == GLogMessageType.None || (_enabledMessageTypes & type) != 0;
        }

        /// <summary>
        /// None is ignored so it cannot clear the mask; combined flags set or clear several types
        /// at once.
        /// </summary>
        public void SetMessageTypeEnabled(GLogMessageType type, bool enabled)
        {
            if (type == GLogMessageType.None)
            {
                return;
            }

            if (enabled)
            {
                _enabledMessageTypes |= type;
            }
            else
            {
                _enabledMessageTypes &= ~type;
            }
        }

        /// <summary>
        /// Выделенный сервер: сервер, который не является клиентом.
        /// </summary>
        static bool IsDedicatedServerRuntime =>
            NetworkManager.main != null && NetworkManager.main.isServer && !NetworkManager.main.isClient;
        #endregion

        /// <summary>
        /// The whole text is rebuilt from the queue on every message, so the cost grows with
        /// MaxLines, not with total history.
        /// </summary>
        void UpdateLog(string message)
        {
            _logLines.Enqueue(message);
            while (_logLines.Count > MaxLines)
            {
                _logLines.Dequeue();
            }
            _logText.text = string.Join("\n", _logLines);
            // 0 is the bottom of a ScrollRect, so the newest line is kept in view.
            _scroll.verticalNormalizedPosition = 0f;
        }

        #region POPUP

        public void ShowWarningPopup(string mess, string title = null, bool showCustom =false ,Action action = null)
        {
            if (showCustom)
            {
                WindowsManager.OpenCustom<Assets.Script.UI.Popups.PopupMessage>().InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Warning, mess, title, action);
            }
            else
            {
                WindowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                    .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Warning, mess, title, action);
            }
        }

        public void ShowInfoPopup(string mess, string title = null, Action action = null)
        {
            WindowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Info, mess, title, action);
        }

        public void ShowErrorPopup(string mess, string title = null, Action action = null)
        {
            WindowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Error, mess, title, action);
        }

        #endregion
    }
    
#if false // Superseded: the build takes UI.Message.GLogMessageType from GLogMessageType.cs, the fuller copy.
    public enum GLogMessageType
    {
        None = 0,
        System = 1 << 0,
        Chat = 1 << 1,
        PvP = 1 << 2,
        Reward = 1 << 3,
        Party = 1 << 4,
        /// <summary>
        /// Bit 11 is separate from the low bits; new types must use unused single bits so mask
        /// checks stay exact.
        /// </summary>
        Validation = 1 << 11,
        All = ~0
    }
#endif
}
