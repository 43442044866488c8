/*
 * Builds a runtime developer overlay entirely from code: a toggle button, a dark panel with a grid
 * of command buttons, and a scrolling text view of recent Unity log messages. Awake ensures an
 * EventSystem exists and builds the fixed UI. Start appends one button per usable potion or bottle
 * item and then resizes the log view to clear the button grid. Each command button resolves the
 * hero's HeroIdentity on the GameManager and forwards a debug request to it; nothing is granted
 * locally. While enabled, the overlay subscribes to Application.logMessageReceived and keeps the
 * most recent log lines in a bounded queue.
 */
using System.Collections.Generic;
using System.Text;
using Server;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Helpers
{
    public sealed class DevConsoleOverlay : MonoBehaviour
    {
        [SerializeField]
        private bool showOnStart = false;

        [SerializeField]
        private Vector2 toggleButtonSize = new Vector2(96f, 48f);

        [SerializeField]
        private Vector2 panelSize = new Vector2(860f, 560f);

        [SerializeField]
        private int potionAmount = 100;

        /// <summary>
        /// Upper bound for the log queue; once reached, each new message evicts the oldest one.
        /// </summary>
        private const int MaxLogEntries = 80;
        private const bool SHOW_DEBUG_UI = false;
        private readonly Queue<string> _logEntries = new Queue<string>(MaxLogEntries);
        /// <summary>
        /// Reused across rebuilds so the full log text is assembled without allocating a new
        /// builder per message.
        /// </summary>
        private readonly StringBuilder _logBuilder = new StringBuilder(4096);
        private RectTransform _panel;
        private RectTransform _logViewport;
        private Font _font;
        private Text _logText;
        private Button _toggleButton;
        /// <summary>
        /// Cached once a lookup succeeds; see TryGetLocalHeroIdentity.
        /// </summary>
        private HeroIdentity _heroIdentity;
        private bool _isVisible;

        private void Awake()
        {
            EnsureEventSystem();
            BuildUi();
            SetVisible(showOnStart ? SHOW_DEBUG_UI : SHOW_DEBUG_UI);
        }

        private void Start()
        {
            CreatePotionButtons();
        }

        private void OnEnable()
        {
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
        }

        private void BuildUi()
        {
            // If the first built-in font cannot be loaded, Arial is used instead so that labels
            // still render.
            _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (_font == null)
                _font = Resources.GetBuiltinResource<Font>("Arial.ttf");

            // Anchor (0,1) is also used as the pivot, so (18,-18) places the button 18 units in
            // from the top-left corner of this object.
            _toggleButton = CreateButton("DEV", transform, new Vector2(0f, 1f), new Vector2(18f, -18f), toggleButtonSize, _font);
            _toggleButton.onClick.AddListener(ToggleVisible);
            _toggleButton.gameObject.SetActive(SHOW_DEBUG_UI);

            _panel = CreatePanel("Dev Console Panel", transform);
            CreateLabel("Dev Console", _panel, new Vector2(0f, 1f), new Vector2(20f, -18f), new Vector2(260f, 40f), _font, 24, TextAnchor.MiddleLeft);

            Button closeButton = CreateButton("Hide", _panel, new Vector2(1f, 1f), new Vector2(-20f, -18f), new Vector2(120f, 42f), _font);
            closeButton.onClick.AddListener(ToggleVisible);

            CreateCommandButtons();

            // Created with CreatePanel's top-left placement, then re-anchored to stretch across
            // the whole panel. offsetMax leaves 68 units at the top for the title and Hide button,
            // and UpdateLogViewport sets the bottom edge above the button rows.
            _logViewport = CreatePanel("Log View", _panel);
            _logViewport.anchorMin = new Vector2(0f, 0f);
            _logViewport.anchorMax = new Vector2(1f, 1f);
            _logViewport.pivot = new Vector2(0.5f, 0.5f);
            _logViewport.offsetMax = new Vector2(-20f, -68f);
            // 16 is the number of fixed command buttons. CreatePotionButtons raises this later
            // once the potion buttons exist.
            UpdateLogViewport(16);

            _logText = CreateLabel("Logs", _logViewport, new Vector2(0f, 1f), new Vector2(12f, -10f), Vector2.zero, _font, 18, TextAnchor.UpperLeft);
            _logText.rectTransform.anchorMin = Vector2.zero;
            _logText.rectTransform.anchorMax = Vector2.one;
            _logText.rectTransform.offsetMin = new Vector2(12f, 10f);
            _logText.rectTransform.offsetMax = new Vector2(-12f, -10f);
            _logText.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Text wraps horizontally, and lines that overflow the bottom are cut off instead of
            // spilling outside the view.
            _logText.verticalOverflow = VerticalWrapMode.Truncate;
        }

        private void CreateCommandButtons()
        {
            // Indices 0-15 lay out three rows of six buttons. Potion buttons continue from index
            // 16 in CreatePotionButtons.
            AddCommandButton(0, "Money +100", () => RequestDebugInventoryGrant(Game.Bag.BagInventoryHelper.CurrencyItemId, 100));
            AddCommandButton(1, "Money +1 000", () => RequestDebugInventoryGrant(Game.Bag.BagInventoryHelper.CurrencyItemId, 1000));
            AddCommandButton(2, "Money +10 000", () => RequestDebugInventoryGrant(Game.Bag.BagInventoryHelper.CurrencyItemId, 10000));
            AddCommandButton(3, "Money +100k", () => RequestDebugInventoryGrant(Game.Bag.BagInventoryHelper.CurrencyItemId, 100000));
            AddCommandButton(4, "Money +1kk", () => RequestDebugInventoryGrant(Game.Bag.BagInventoryHelper.CurrencyItemId, 1000000));
            AddCommandButton(5, "EXP +100", () => RequestDebugProgressGrant(100, 0));
            AddCommandButton(6, "EXP +1 000", () => RequestDebugProgressGrant(1000, 0));
            AddCommandButton(7, "EXP +10 000", () => RequestDebugProgressGrant(10000, 0));
            AddCommandButton(8, "EXP +100k", () => RequestDebugProgressGrant(100000, 0));
            AddCommandButton(9, "EXP +1kk", () => RequestDebugProgressGrant(1000000, 0));
            AddCommandButton(10, "SP +100", () => RequestDebugProgressGrant(0, 100));
            AddCommandButton(11, "SP +1 000", () => RequestDebugProgressGrant(0, 1000));
            AddCommandButton(12, "SP +10 000", () => RequestDebugProgressGrant(0, 10000));
            AddCommandButton(13, "SP +100k", () => RequestDebugProgressGrant(0, 100000));
            AddCommandButton(14, "SP +1kk", () => RequestDebugProgressGrant(0, 1000000));
            AddCommandButton(15, "Teleport", RequestDebugTeleport);
        }

        private void CreatePotionButtons()
        {
            if (Menu.ItemData.instance == null || Menu.ItemData.instance.item_usable_set == null)
            {
                Debug.LogWarning("[DEVCONSOLE] potion buttons were not created: ItemData is not ready.");
                return;
            }

            // Continues the grid after the 16 fixed commands, so the first potion lands at row 2,
            // column 4.
            int buttonIndex = 16;
            for (int i = 0; i < Menu.ItemData.instance.item_usable_set.Count; i++)
            {
                Menu.Item item = Menu.ItemData.instance.item_usable_set[i];
                // Keeps only items flagged as potion or with a bottle type other than Null. Null
                // entries are skipped.
                if (item == null || (!item.potion && item.bottle_Type == Game.Slot.Enum.BottleType.Null))
                    continue;

                if (item.item_ID <= 0)
                    continue;

                // Copied into a per-iteration local so that each lambda grants its own item.
                // potionAmount is read when the button is clicked, not when the button is created.
                int itemId = item.item_ID;
                AddCommandButton(buttonIndex++, item.ItemName, () => RequestDebugInventoryGrant(itemId, potionAmount));
            }

            // buttonIndex now equals the total number of buttons placed, fixed and potion buttons
            // together.
            UpdateLogViewport(buttonIndex);
        }

        /// <summary>
        /// Places buttons in a six-column grid measured from the panel's bottom-left corner:
        /// 136-unit column pitch for 128-wide buttons, 44-unit row pitch for 36-high buttons.
        /// Example: index 7 gives row 1, column 1, so x = 20 + 136 = 156 and y = 24 + 44 = 68.
        /// </summary>
        private void AddCommandButton(int index, string label, UnityAction action)
        {
            int row = index / 6;
            int column = index % 6;
            float x = 20f + column * 136f;
            float y = 24f + row * 44f;
            Button button = CreateButton(label, _panel, new Vector2(0f, 0f), new Vector2(x, y), new Vector2(128f, 36f), _font);
            button.onClick.AddListener(action);
        }

        /// <summary>
        /// Lifts the log view's bottom edge above every button row. Example: 16 buttons gives
        /// ceil(16/6) = 3 rows, so the bottom inset is 24 + 3*44 + 12 = 168.
        /// </summary>
        private void UpdateLogViewport(int buttonCount)
        {
            // Guards calls made before BuildUi has created the viewport.
            if (_logViewport == null)
                return;

            int rows = Mathf.CeilToInt(buttonCount / 6f);
            _logViewport.offsetMin = new Vector2(20f, 24f + rows * 44f + 12f);
        }

        /// <summary>
        /// uGUI buttons receive clicks only through an EventSystem, so one is created when the
        /// scene has none.
        /// </summary>
        private void EnsureEventSystem()
        {
            if (EventSystem.current != null)
                return;

            GameObject eventSystemObject = new GameObject("Dev Console EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            // Parented to the overlay, so it is destroyed together with it.
            eventSystemObject.transform.SetParent(transform, false);
        }

        /// <summary>
        /// Every panel starts anchored and pivoted at its parent's top-left, offset (18,-78), sized
        /// to panelSize, with a near-opaque dark background. Callers re-anchor it if they need
        /// something else.
        /// </summary>
        private RectTransform CreatePanel(string objectName, Transform parent)
        {
            GameObject panelObject = new GameObject(objectName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            panelObject.layer = gameObject.layer;
            panelObject.transform.SetParent(parent, false);

            RectTransform rect = (RectTransform)panelObject.transform;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(18f, -78f);
            rect.sizeDelta = panelSize;

            Image image = panelObject.GetComponent<Image>();
            image.color = new Color(0.05f, 0.06f, 0.07f, 0.92f);
            return rect;
        }

        /// <summary>
        /// The anchor doubles as the pivot, so position is the offset of the matching corner. The
        /// caption label is stretched to fill the button's full rect.
        /// </summary>
        private Button CreateButton(string label, Transform parent, Vector2 anchor, Vector2 position, Vector2 size, Font font)
        {
            GameObject buttonObject = new GameObject(label + " Button", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            buttonObject.layer = gameObject.layer;
            buttonObject.transform.SetParent(parent, false);

            RectTransform rect = (RectTransform)buttonObject.transform;
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = anchor;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;

            Image image = buttonObject.GetComponent<Image>();
            image.color = new Color(0.16f, 0.19f, 0.23f, 0.96f);

            Button button = buttonObject.GetComponent<Button>();
            ColorBlock colors = button.colors;
            colors.highlightedColor = new Color(0.25f, 0.30f, 0.36f, 1f);
            colors.pressedColor = new Color(0.10f, 0.12f, 0.15f, 1f);
            button.colors = colors;

            Text text = CreateLabel(label, rect, Vector2.zero, Vector2.zero, Vector2.zero, font, 18, TextAnchor.MiddleCenter);
            text.rectTransform.anchorMin = Vector2.zero;
            text.rectTransform.anchorMax = Vector2.one;
            text.rectTransform.offsetMin = Vector2.zero;
            text.rectTransform.offsetMax = Vector2.zero;
            return button;
        }

        /// <summary>
        /// Label objects share the overlay's layer, so they are drawn with the rest of its UI.
        /// </summary>
        private Text CreateLabel(string label, Transform parent, Vector2 anchor, Vector2 position, Vector2 size, Font font, int fontSize, TextAnchor alignment)
        {
            GameObject labelObject = new GameObject(label + " Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
            labelObject.layer = gameObject.layer;
            labelObject.transform.SetParent(parent, false);

            RectTransform rect = (RectTransform)labelObject.transform;
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = anchor;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;

            Text text = labelObject.GetComponent<Text>();
            text.text = label;
            text.font = font;
            text.fontSize = fontSize;
            text.alignment = alignment;
            text.color = Color.white;
            // Turned off so that labels never intercept clicks meant for the buttons underneath
            // them.
            text.raycastTarget = false;
            return text;
        }

        private void ToggleVisible()
        {
            SetVisible(!_isVisible);
        }

        /// <summary>
        /// Only the panel is toggled. The DEV toggle button's active state is set separately in
        /// BuildUi.
        /// </summary>
        private void SetVisible(bool visible)
        {
            _isVisible = visible;
            _panel.gameObject.SetActive(visible);
        }

        /// <summary>
        /// The stack trace is dropped, and each entry is stored as "[LogType] message". When the
        /// queue is at capacity the oldest entry is removed first, so the count stays at
        /// MaxLogEntries.
        /// </summary>
        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (_logEntries.Count == MaxLogEntries)
                _logEntries.Dequeue();

            _logEntries.Enqueue("[" + type + "] " + condition);
            RebuildLogs();
        }

        /// <summary>
        /// Rebuilds the whole text from the queue on every change, oldest entry first, one line per
        /// entry.
        /// </summary>
        private void RebuildLogs()
        {
            _logBuilder.Length = 0;
            foreach (string entry in _logEntries)
                _logBuilder.AppendLine(entry);

            // Entries are still queued when the label does not exist yet, and they appear on the
            // next rebuild.
            if (_logText != null)
                _logText.text = _logBuilder.ToString();
        }

        private void ClearLogs()
        {
            _logEntries.Clear();
            RebuildLogs();
        }

        /// <summary>
        /// The grant is only requested through HeroIdentity. If the hero cannot be found, a warning
        /// is logged and nothing else happens.
        /// </summary>
        private void RequestDebugInventoryGrant(int itemId, int amount)
        {
            if (!TryGetLocalHeroIdentity(out HeroIdentity heroIdentity))
            {
                Debug.LogWarning("[DEVCONSOLE] inventory grant rejected: owning hero is not ready.");
                return;
            }

            heroIdentity.RequestDebugInventoryGrant(itemId, amount);
        }

        private void RequestDebugProgressGrant(int exp, int sp)
        {
            if (!TryGetLocalHeroIdentity(out HeroIdentity heroIdentity))
            {
                Debug.LogWarning("[DEVCONSOLE] progress grant rejected: owning hero is not ready.");
                return;
            }

            heroIdentity.RequestDebugProgressGrant(exp, sp);
        }

        private void RequestDebugTeleport()
        {
            if (!TryGetLocalHeroIdentity(out HeroIdentity heroIdentity))
            {
                Debug.LogWarning("[DEVCONSOLE] teleport rejected: owning hero is not ready.");
                return;
            }

            // The destination is fixed. The button offers no choice of location.
            heroIdentity.RequestDebugTeleport(Game.Locations.TeleportType.TalkingIslandVillage);
        }

        /// <summary>
        /// Returns the cached component when it is still alive. Unity's overloaded null check
        /// treats a destroyed component as null, which triggers a fresh lookup on GameManager.I. A
        /// failed lookup leaves the cache null, so the next click tries again.
        /// </summary>
        private bool TryGetLocalHeroIdentity(out HeroIdentity heroIdentity)
        {
            if (_heroIdentity != null)
            {
                heroIdentity = _heroIdentity;
                return true;
            }

            _heroIdentity = Game.GameManager.I != null ? Game.GameManager.I.GetComponent<HeroIdentity>() : null;
            heroIdentity = _heroIdentity;
            return heroIdentity != null;
        }
    }
}
