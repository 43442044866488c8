using System;
using System.Collections;
using System.Globalization;
using DG.Tweening;
using Game.Bag;
using Game.Slot.Enum;
using Game;
using Menu;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Windows;

namespace UI.Popups
{
    /// <summary>
    /// Представляет предмет склада, реализующий интерфейсы IPurchasable и ICloneable.
    /// </summary>
    public class WarehouseItem : Game.Core.Interface.IPurchasable, ICloneable
    {
        /// <summary>
        /// Идентификатор предмета.
        /// </summary>
        public int ItemId { get; private set; }

        /// <summary>
        /// Цена предмета.
        /// </summary>
        public int Price { get; private set; }

        /// <summary>
        /// Название предмета.
        /// </summary>
        public string ItemName { get; private set; }

        /// <summary>
        /// Количество предметов.
        /// </summary>
        public int ItemAmount { get; set; }

        /// <summary>
        /// Тип экипировки.
        /// </summary>
        public EquipmentType EquipmentType { get; private set; }

        /// <summary>
        /// Конструктор для инициализации предмета склада из объекта Bag.
        /// </summary>
        /// <param name="bag">Объект Bag, содержащий информацию о предмете.</param>
        /// <exception cref="ArgumentException">Выбрасывается, если предмет с данным ID не найден.</exception>
        public WarehouseItem(Bag bag)
        {
            ItemId = bag.item_id;
            // Amounts are narrowed through ClampToInt because ItemAmount is an int, so a larger
            // stored amount is capped rather than wrapped.
            ItemAmount = BagInventoryHelper.ClampToInt(bag.item_amount);
            EquipmentType = bag.equipmentType;

            // The price and name come from ItemsData, so an id missing from that table makes the
            // constructor throw instead of building an item with no price.
            var item = GameManager.I.ItemsData.Get_Item(bag.item_id);
            if (item == null)
                throw new ArgumentException($"Item with ID {bag.item_id} not found in ItemsData.");

            Price = item.price;
            ItemName = item.ItemName;
        }

        /// <summary>
        /// Создает копию текущего экземпляра WarehouseItem.
        /// </summary>
        /// <returns>Новый объект WarehouseItem, идентичный текущему.</returns>
        public object Clone()
        {
            // The clone goes back through the constructor, so it looks up ItemsData again and can
            // throw if the id has since become unknown.
            return new WarehouseItem(new Bag
            {
                item_id = ItemId,
                item_amount = ItemAmount,
                equipmentType = EquipmentType
            });
        }
    }

    /// <summary>
    /// Представляет окно popups_bag с анимациями прозрачности (альфа-канал) и перемещения по оси X,
    /// сеткой инвентаря и отображением текущего и максимального размера сумки.
    /// </summary>
    internal class PopupsBag : BaseWindowAnimatedAlphaMoved
    {
        [Header("Bag")]
        [SerializeField] private TMP_Text goldLabel;
        [SerializeField] private GridLayoutGroup gridLayoutGroup;
        [SerializeField] private GridLayoutGroup gridEmptyLayoutGroup;
        [SerializeField] private GameObject itemPrefab;
        [SerializeField] private GameObject emptyItemPrefab;
        [SerializeField] private LayoutElement emptyItemLayoutElement;
        [SerializeField] private LayoutElement itemLayoutElement;
        [SerializeField] private TMP_Text size_bag;

        [Header("Help Info")]
        [SerializeField] private Button helpButton;
        [SerializeField] private RectTransform helpInfoRoot;
        [SerializeField] private CanvasGroup helpInfoCanvasGroup;
        [SerializeField] private Button helpInfoCloseButton;

        private Sequence _helpInfoSequence;
        private bool _isHelpInfoVisible;
        private const float HelpInfoAnimationDuration = 0.25f;

        private void Awake()
        {
            SetupHelpInfo(resetState: true);
        }

        /// <summary>
        /// Инициализирует инвентарь, создавая пустые слоты на основе данных из GameManager,
        /// подписывается на события изменения предметов и денег, запускает корутину настройки сетки
        /// и отображает отформатированную информацию о золоте.
        /// </summary>
        private void Start()
        {
            // The empty background slots are counted from the first inventory's rows times
            // columns, and they are built only once here, not on every rebuild.
            int size = GameManager.I.inventory[0].row * GameManager.I.inventory[0].colum;

            for (int i = 0; i < size; i++)
            {
                // Passing true keeps world position on parenting, so the scale is reset to one
                // just below, or the slot would inherit the grid's scale.
                var newItem = Instantiate(emptyItemPrefab, gridEmptyLayoutGroup.transform, true);
                newItem.name = i.ToString();
                newItem.transform.localScale = Vector3.one;
            }

            // Money changes, pickups and equip events all share one handler, because each of them
            // can alter both the item grid and the gold label.
            E.DropItem += OnDropItem;
            E.PickUpItem += OnDropItem;
            E.PutEquipItem += OnDropItem;
            E.UsedItem += OnDropItem;
            E.RemoteEquipItem += OnDropItem;
            E.ChangeMoney += OnDropItem;
            StartCoroutine(SetViewGrid());

            Helpers.AdenaFormatter.SetText(goldLabel, GameManager.I.Money);
        }

        /// <summary>
        /// Every showing starts with the help panel hidden and its button listeners attached again,
        /// since hiding removed them.
        /// </summary>
        public override void OnStartShow()
        {
            base.OnStartShow();
            SetupHelpInfo(resetState: true);
        }

        /// <summary>
        /// Listeners and the running tween are dropped before the base hide, so the help panel
        /// cannot be toggled or keep animating while the window closes.
        /// </summary>
        public override void OnStartHide()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            base.OnStartHide();
        }

        private void OnDropItem()
        {
            // Each event starts its own rebuild, so several events in one frame run several
            // coroutines, and each one destroys whatever slots the others created.
            StartCoroutine(SetViewGrid());
            Helpers.AdenaFormatter.SetText(goldLabel, GameManager.I.Money);
        }

        /// <summary>
        /// Корутина, которая перестраивает сетку инвентаря: уничтожает существующие слоты,
        /// создает новые на основе списка предметов из GameManager, временно отключает LayoutElement
        /// и включает обратно в конце.
        /// </summary>
        private IEnumerator SetViewGrid()
        {
            // Layout elements stay disabled while children are destroyed and added, and are only
            // enabled again after a frame has passed.
            emptyItemLayoutElement.enabled = false;
            itemLayoutElement.enabled = false;

            // Destroy is deferred to the end of the frame, so the old slots are still children
            // while the new ones are added in this same frame.
            foreach (Transform child in gridLayoutGroup.transform)
                Destroy(child.gameObject);

            var i = 0;
            foreach (var itemGame in GameManager.I.BagItems)
            {
                // Entries with a non-positive id or amount are wiped in place in BagItems and get
                // no slot, so the slot count can be smaller than BagItems.Count.
                if (itemGame.item_id <= 0 || itemGame.item_amount <= 0)
                {
                    itemGame.item_id = 0;
                    itemGame.item_amount = 0;
                    itemGame.equipmentType = EquipmentType.Null;
                    itemGame.typeBottle = BottleType.Null;
                }
                else
                {
                    var newItem = Instantiate(itemPrefab, gridLayoutGroup.transform, true);
                    newItem.name = itemGame.item_id.ToString();
                    newItem.GetComponent<BagItem>().Initialize(itemGame);
                    newItem.transform.localScale = Vector3.one;
                    i++;
                }
            }

            // Waiting one frame lets the deferred destroys complete before the layout elements are
            // enabled again and the size text is computed.
            yield return null;

            emptyItemLayoutElement.enabled = true;
            itemLayoutElement.enabled = true;

            SetViewSizeBugAndWarehouse();
        }

        /// <summary>
        /// Устанавливает текст для элемента size_bag, показывающий текущее количество непустых предметов в инвентаре
        /// и максимальный размер сумки. Например: "5/20".
        /// </summary>
        private void SetViewSizeBugAndWarehouse()
        {
            // Only entries with a positive id are counted. For example, 5 filled entries in a bag
            // of 20 show "5/20".
            size_bag.text = GameManager.I.BagItems.FindAll(b => b.item_id > 0).Count.ToString(CultureInfo.InvariantCulture)
                            + "/" + GameManager.I.MaxBagSize;
        }

        /// <summary>
        /// Подписывает кнопку помощи на переключение информации помощи,
        /// а кнопку закрытия — на её скрытие. При resetState информация
        /// мгновенно скрывается.
        /// </summary>
        private void SetupHelpInfo(bool resetState = false)
        {
            if (helpButton != null)
            {
                // Removing before adding keeps this idempotent, since it runs on Awake, on every
                // show and on every ShowHelpInfo, and the handler would otherwise stack.
                helpButton.onClick.RemoveListener(ToggleHelpInfo);
                helpButton.onClick.AddListener(ToggleHelpInfo);
            }

            if (helpInfoCloseButton != null)
            {
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
                helpInfoCloseButton.onClick.AddListener(HideHelpInfo);
            }

            if (resetState)
                SetHelpInfoStateInstant(false);
        }

        /// <summary>
        /// Удаляет слушателей для закрытия и переключения информации помощи.
        /// </summary>
        private void RemoveHelpInfoButtonListeners()
        {
            if (helpButton != null)
                helpButton.onClick.RemoveListener(ToggleHelpInfo);

            if (helpInfoCloseButton != null)
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }

        /// <summary>
        /// Переключает отображение информации помощи в зависимости от её текущей видимости:
        /// скрытую показывает с анимацией, видимую скрывает с анимацией.
        /// </summary>
        private void ToggleHelpInfo()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfo();
            }
            else
            {
                ShowHelpInfo();
            }
        }

        /// <summary>
        /// Показывает информацию помощи с анимацией сдвига и появления.
        /// Если информация уже видна, лишь делает её снова интерактивной.
        /// </summary>
        private void ShowHelpInfo()
        {
            SetupHelpInfo();
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            // An already visible panel only has its input turned back on, so no new slide or fade
            // is started.
            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            // Any running hide is killed first, so the show tween starts from wherever the panel
            // has stopped.
            KillHelpInfoSequence();
            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            // The flag is set before the tween starts, so a second toggle during the animation is
            // treated as a hide.
            _isHelpInfoVisible = true;

            // OnKill also clears the field, so a sequence that is interrupted never leaves a dead
            // reference behind to be killed twice.
            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration).SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration).SetEase(Ease.OutQuad))
                .OnKill(() =>
                {
                    _helpInfoSequence = null;
                })
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                });
        }

        /// <summary>
        /// Скрывает информацию помощи с анимацией.
        /// </summary>
        private void HideHelpInfo()
        {
            HideHelpInfoInternal(true);
        }

        /// <summary>
        /// Скрывает информацию помощи с анимацией или мгновенно.
        /// С начала скрытия информация перестаёт принимать ввод.
        /// </summary>
        /// <param name="animate">Скрывать ли информацию помощи с анимацией.</param>
        /// <param name="onComplete">Событие сразу после закрытия информации помощи.</param>
        private void HideHelpInfoInternal(bool animate, TweenCallback onComplete = null)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                // Without the panel references the callback still runs, so a close that waits on
                // it cannot stall.
                onComplete?.Invoke();
                return;
            }

            // Even when the panel is already hidden, it is still snapped to its hidden position
            // and the callback fires at once.
            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillHelpInfoSequence();
            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            // The instant path clears the visibility flag inside SetHelpInfoStateInstant, while
            // the animated path clears it below, before its tween starts.
            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            _isHelpInfoVisible = false;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration).SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration).SetEase(Ease.InQuad))
                .OnKill(() =>
                {
                    _helpInfoSequence = null;
                })
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    // The callback runs only when the tween completes. If the sequence is killed,
                    // for example by a new show, the callback is lost.
                    onComplete?.Invoke();
                });
        }

        /// <summary>
        /// Устанавливает состояние информации помощи без анимации.
        /// </summary>
        /// <param name="isVisible">Должна ли информация помощи быть видимой.</param>
        private void SetHelpInfoStateInstant(bool isVisible)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            helpInfoRoot.anchoredPosition = new Vector2(GetHelpInfoAnchoredX(isVisible), helpInfoRoot.anchoredPosition.y);
            helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            helpInfoCanvasGroup.interactable = isVisible;
            helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        /// <summary>
        /// Находит координату X (anchoredPosition) информации помощи.
        /// </summary>
        /// <param name="isVisible">В каком состоянии находится информация помощи.</param>
        /// <returns>0 для видимого состояния, иначе ширина панели.</returns>
        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
                return 0f;

            // The hidden panel sits one full panel width to the right of its visible spot. For a
            // panel 300 wide, hidden is x = 300 and shown is x = 0.
            return isVisible ? 0f : helpInfoRoot.rect.width;
        }

        /// <summary>
        /// Останавливает анимацию информации помощи, если она запущена.
        /// </summary>
        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            _helpInfoSequence.Kill();
            _helpInfoSequence = null;
        }

        /// <summary>
        /// При нажатии Close сначала скрывает открытую информацию помощи, затем закрывает окно.
        /// </summary>
        protected override void OnCloseButtonClicked()
        {
            // The window closes only after the hide animation has completed, so the panel slides
            // out first and does not vanish with the window.
            if (_isHelpInfoVisible)
            {
                HideHelpInfoInternal(true, () =>
                {
                    Close();
                });
                return;
            }

            Close();
        }

        private void OnDestroy()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();

            // These unsubscriptions mirror the six events subscribed in Start.
            E.DropItem -= OnDropItem;
            E.PutEquipItem -= OnDropItem;
            E.UsedItem -= OnDropItem;
            E.RemoteEquipItem -= OnDropItem;
            E.ChangeMoney -= OnDropItem;
            E.PickUpItem -= OnDropItem;
        }
    }
}
