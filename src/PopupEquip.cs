/*
 * Shows the player's equipped items and equipment stats in a window, with a help panel that slides
 * in and out over it. Start subscribes to two equip events and does a first refresh. Each refresh
 * rewrites the stat labels, empties every slot grid and rebuilds one item view for each occupied
 * entry in GameManager.I.SlotEquipmentItems. The help panel runs on one DOTween sequence plus the
 * _isHelpInfoVisible flag, and show, hide, the instant setter and the window hooks each kill or
 * replace that sequence first. Closing the window while the panel is visible first plays the hide
 * tween, then closes.
 */
using System;
using DG.Tweening;
using Game;
using Game.Bag;
using Game.Slot;
using Game.Slot.Enum;
using Helpers;
using Menu;
using UnityEngine;
using UnityEngine.UI;
using Windows;
using TMPro;

internal class PopupEquip : BaseWindowAnimatedAlphaMoved
{
    /// <summary>
    /// Eleven slot grids. AssignToContainer maps each EquipmentType to one of them, and
    /// OnChangeEquip clears all eleven before every rebuild.
    /// </summary>
    [Header("Equipments")] [SerializeField]
    private GridLayoutGroup NecklaceContainer;

    [SerializeField] private GridLayoutGroup RingContainer;
    [SerializeField] private GridLayoutGroup ArmorContainer;
    [SerializeField] private GridLayoutGroup BeltContainer;
    [SerializeField] private GridLayoutGroup BraceletContainer;
    [SerializeField] private GridLayoutGroup GlovesContainer;
    [SerializeField] private GridLayoutGroup HeadGearContainer;
    [SerializeField] private GridLayoutGroup LeftHandContainer;
    [SerializeField] private GridLayoutGroup RightHandContainer;
    [SerializeField] private GridLayoutGroup ShoesContainer;
    [SerializeField] private GridLayoutGroup ShoulderContainer;

    /// <summary>
    /// Stat labels filled by ChangeStatusEquip; all but LevelTitle are read from the equipment
    /// status block.
    /// </summary>
    [SerializeField] private TextMeshProUGUI AtkTitle;
    [SerializeField] private TextMeshProUGUI DefTitle;
    [SerializeField] private TextMeshProUGUI EvasionTitle;
    [SerializeField] private TextMeshProUGUI AccuracyTitle;
    [SerializeField] private TextMeshProUGUI CrtTitle;
    [SerializeField] private TextMeshProUGUI ASpdTitle;
    [SerializeField] private TextMeshProUGUI ARangTitle;
    [SerializeField] private TextMeshProUGUI SpdTitle;
    [SerializeField] private TextMeshProUGUI LevelTitle;
    [SerializeField] private RawImage Avatar;
    /// <summary>
    /// Instantiated once per occupied equipment slot on every refresh.
    /// </summary>
    [SerializeField] private BagItem itemPrefab;

    [Header("Help Info")]
    [SerializeField] private Button helpButton;
    [SerializeField] private RectTransform helpInfoRoot;
    [SerializeField] private CanvasGroup helpInfoCanvasGroup;
    [SerializeField] private Button helpInfoCloseButton;
    /// <summary>
    /// The running show or hide tween, or null. It is cleared by the sequence's own kill and
    /// complete callbacks and by KillHelpInfoSequence.
    /// </summary>
    private Sequence _helpInfoSequence;
    /// <summary>
    /// Holds the target state rather than the current look: it flips when a tween starts, so a hide
    /// still in progress already reads false.
    /// </summary>
    private bool _isHelpInfoVisible;
    /// <summary>
    /// Seconds, shared by the slide and the fade so both finish together.
    /// </summary>
    private const float HelpInfoAnimationDuration = 0.25f;

    private void Awake()
    {
        // Wires the help buttons and snaps the panel off-screen and transparent before the window
        // is first used.
        SetupHelpInfo(true);
    }
    
    private void Start()
    {
        // Both events lead to the same full rebuild; OnDestroy removes these subscriptions.
        E.PutEquipItem += OnChangeEquip;
        E.RemoteEquipItem += OnRemoteEquip;
        // Initial fill, without waiting for either event.
        OnChangeEquip();
        SetPlayerAvatar();
    }

    public override void OnStartShow()
    {
        base.OnStartShow();
        // Snaps the panel hidden each time the window opens, and re-adds the listeners that
        // OnStartHide removed.
        SetupHelpInfo(true);
    }

    public override void OnStartHide()
    {
        // The tween is killed wherever it stands, which can leave the panel mid-slide; the next
        // OnStartShow snaps it hidden again.
        RemoveHelpInfoButtonListeners();
        KillHelpInfoSequence();
        base.OnStartHide();
    }

    private void OnRemoteEquip()
    {
        OnChangeEquip();
    }

    private void OnChangeEquip()
    {
        ChangeStatusEquip();

        ClearGrid(NecklaceContainer);
        ClearGrid(ArmorContainer);
        ClearGrid(HeadGearContainer);
        ClearGrid(LeftHandContainer);
        ClearGrid(RightHandContainer);
        ClearGrid(BeltContainer);
        ClearGrid(BraceletContainer);
        ClearGrid(GlovesContainer);
        ClearGrid(ShoulderContainer);
        ClearGrid(ShoesContainer);
        ClearGrid(RingContainer);

        // Slots with item_id 0 or type Null count as empty and are skipped. The grid is chosen by
        // the slot's equipmentType, while the view's Bag takes equipment_Type from the item
        // record.
        foreach (var slotEquipmentItem in GameManager.I.SlotEquipmentItems)
        {
            if (slotEquipmentItem.item_id != 0 && slotEquipmentItem.equipmentType != EquipmentType.Null)
            {
                var equip = PurrNet.UnityProxy.Instantiate(itemPrefab);
                var fourth = ItemData.instance.Get_Item(slotEquipmentItem.item_id);
                // The view data is a single item (amount 1) flagged as equipped.
                var data = new Game.Bag.Bag
                {
                    equipmentType = fourth.equipment_Type,
                    item_amount = 1,
                    item_id = fourth.item_ID,
                    isEquip = true
                };
                equip.Initialize(data);
                AssignToContainer(equip.gameObject, slotEquipmentItem.equipmentType);
            }
        }
    }

    /// <summary>
    /// Destroys every child of the grid, including the right-hand clone made for two-handed items.
    /// </summary>
    private static void ClearGrid(GridLayoutGroup container)
    {
        foreach (Transform child in container.transform)
            PurrNet.UnityProxy.Destroy(child.gameObject);
    }

    /// <summary>
    /// A Null or unmapped type throws ArgumentOutOfRangeException, which ends the refresh loop in
    /// OnChangeEquip for the remaining slots.
    /// </summary>
    private void AssignToContainer(GameObject item, EquipmentType type)
    {
        switch (type)
        {
            case EquipmentType.Necklace:
                item.transform.SetParent(NecklaceContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Armor:
                item.transform.SetParent(ArmorContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Head_Gear:
                item.transform.SetParent(HeadGearContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Left_Hand:
                item.transform.SetParent(LeftHandContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Right_Hand:
                item.transform.SetParent(RightHandContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Shoes:
                item.transform.SetParent(ShoesContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Gloves:
                item.transform.SetParent(GlovesContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Shoulder:
                item.transform.SetParent(ShoulderContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Bracelet:
                item.transform.SetParent(BraceletContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Belt:
                item.transform.SetParent(BeltContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Ring:
                item.transform.SetParent(RingContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Two_Hand:
                item.transform.SetParent(LeftHandContainer.transform, worldPositionStays: false);
                // A two-handed item fills both hand slots: the view goes under the left grid and a
                // clone of it under the right.
                PurrNet.UnityProxy.Instantiate(item.transform, RightHandContainer.transform, worldPositionStays: false);
                break;
            case EquipmentType.Null:
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Combat stats come from statusEquip, and the level from the base status. The four fields
    /// formatted with InvariantCulture show the same decimal separator in every locale; the rest
    /// use the current culture.
    /// </summary>
    private void ChangeStatusEquip()
    {
        var data = GameManager.I.PlayerStatus.statusEquip;
        AtkTitle.text = data.atk.ToString();
        DefTitle.text = data.def.ToString();
        EvasionTitle.text = data.evasion.ToString();
        AccuracyTitle.text = data.accuracy.ToString();
        CrtTitle.text = data.criticalRate.ToString(System.Globalization.CultureInfo.InvariantCulture);
        ASpdTitle.text = data.atkSpd.ToString(System.Globalization.CultureInfo.InvariantCulture);
        ARangTitle.text = data.atkRange.ToString(System.Globalization.CultureInfo.InvariantCulture);
        SpdTitle.text = data.movespd.ToString(System.Globalization.CultureInfo.InvariantCulture);
        LevelTitle.text = GameManager.I.PlayerStatus.status.lv.ToString();
    }

    private void SetPlayerAvatar()
    {
        // Set once from Start; equip changes do not refresh it.
        Avatar.texture = GameManager.I.HeroController.HeroImage;
    }

    /// <summary>
    /// Removing before adding keeps a single listener per button however often this runs (Awake,
    /// each OnStartShow, each ShowHelpInfo). With resetState the panel is also snapped hidden;
    /// ShowHelpInfo only re-wires.
    /// </summary>
    private void SetupHelpInfo(bool resetState = false)
    {
        if (helpButton != null)
        {
            helpButton.onClick.RemoveListener(ToggleHelpInfo);
            helpButton.onClick.AddListener(ToggleHelpInfo);
        }

        if (helpInfoCloseButton != null)
        {
            helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
            helpInfoCloseButton.onClick.AddListener(HideHelpInfo);
        }

        if (resetState)
        {
            SetHelpInfoStateInstant(false);
        }
    }

    private void RemoveHelpInfoButtonListeners()
    {
        if (helpButton != null)
        {
            helpButton.onClick.RemoveListener(ToggleHelpInfo);
        }

        if (helpInfoCloseButton != null)
        {
            helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }
    }

    private void ToggleHelpInfo()
    {
        if (_isHelpInfoVisible)
        {
            HideHelpInfo();
            return;
        }

        ShowHelpInfo();
    }

    private void ShowHelpInfo()
    {
        SetupHelpInfo();

        // Without both references nothing can be animated, and the flag is left unchanged.
        if (helpInfoRoot == null || helpInfoCanvasGroup == null)
        {
            return;
        }

        // Already shown or showing: only input is re-enabled, and the running tween is left alone.
        if (_isHelpInfoVisible)
        {
            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            return;
        }

        // Stops a hide that is still running. Its onComplete runs only from OnComplete, so a hide
        // started by OnCloseButtonClicked then never closes the window.
        KillHelpInfoSequence();

        // Input turns on at once, so the panel is clickable while it fades in.
        helpInfoCanvasGroup.interactable = true;
        helpInfoCanvasGroup.blocksRaycasts = true;
        _isHelpInfoVisible = true;

        // Slides anchored x from its current value to 0 while alpha goes to 1. Join runs the fade
        // alongside the slide, and both callbacks clear the field so KillHelpInfoSequence finds
        // nothing left to kill.
        _helpInfoSequence = DG.Tweening.DOTween.Sequence()
            .Append(helpInfoRoot
                .DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.OutCubic))
            .Join(helpInfoCanvasGroup
                .DOFade(1f, HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.OutQuad))
            .OnKill(() => _helpInfoSequence = null)
            .OnComplete(() => _helpInfoSequence = null);
    }

    private void HideHelpInfo()
    {
        HideHelpInfoInternal(true);
    }

    /// <summary>
    /// onComplete runs at once when a reference is missing, when the panel is already hidden, or
    /// when animate is false. Otherwise it runs after the hide tween finishes, so a pending close
    /// is kept in each of these paths.
    /// </summary>
    private void HideHelpInfoInternal(bool animate, DG.Tweening.TweenCallback onComplete = null)
    {
        if (helpInfoRoot == null || helpInfoCanvasGroup == null)
        {
            onComplete?.Invoke();
            return;
        }

        if (!_isHelpInfoVisible)
        {
            SetHelpInfoStateInstant(false);
            onComplete?.Invoke();
            return;
        }

        KillHelpInfoSequence();

        // Input is turned off before any tween so the fading panel cannot be clicked.
        helpInfoCanvasGroup.interactable = false;
        helpInfoCanvasGroup.blocksRaycasts = false;

        if (!animate)
        {
            SetHelpInfoStateInstant(false);
            onComplete?.Invoke();
            return;
        }

        // The animated path clears the flag here; the instant path clears it through
        // SetHelpInfoStateInstant.
        _isHelpInfoVisible = false;

        // Slides to x equal to the panel's width, one full width right of the visible spot, while
        // fading to 0.
        _helpInfoSequence = DG.Tweening.DOTween.Sequence()
            .Append(helpInfoRoot
                .DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.InCubic))
            .Join(helpInfoCanvasGroup
                .DOFade(0f, HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.InQuad))
            .OnKill(() => _helpInfoSequence = null)
            .OnComplete(() =>
            {
                _helpInfoSequence = null;
                onComplete?.Invoke();
            });
    }

    private void SetHelpInfoStateInstant(bool isVisible)
    {
        if (helpInfoRoot == null || helpInfoCanvasGroup == null)
        {
            return;
        }

        // Example: a panel 400 wide sits at x = 0 when visible and x = 400 when hidden, and y is
        // kept in both cases.
        helpInfoRoot.anchoredPosition = new Vector2(GetHelpInfoAnchoredX(isVisible), helpInfoRoot.anchoredPosition.y);
        helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
        helpInfoCanvasGroup.interactable = isVisible;
        helpInfoCanvasGroup.blocksRaycasts = isVisible;
        _isHelpInfoVisible = isVisible;
    }

    /// <summary>
    /// Returns 0 for the visible position or a missing root; the hidden position is the root's own
    /// rect width.
    /// </summary>
    private float GetHelpInfoAnchoredX(bool isVisible)
    {
        if (helpInfoRoot == null)
        {
            return 0f;
        }

        if (isVisible)
        {
            return 0f;
        }

        return helpInfoRoot.rect.width;
    }

    private void KillHelpInfoSequence()
    {
        if (_helpInfoSequence == null)
        {
            return;
        }

        // Kill does not complete the sequence, so OnComplete callbacks, including a queued close,
        // do not run.
        _helpInfoSequence.Kill();
        _helpInfoSequence = null;
    }

    /// <summary>
    /// With the panel visible, the window closes only after the hide tween completes.
    /// </summary>
    protected override void OnCloseButtonClicked()
    {
        if (_isHelpInfoVisible)
        {
            HideHelpInfoInternal(true, () => Close());
            return;
        }

        Close();
    }

    /// <summary>
    /// Undoes the listener wiring and the two event subscriptions made in Start, and stops any
    /// running panel tween.
    /// </summary>
    private void OnDestroy()
    {
        RemoveHelpInfoButtonListeners();
        KillHelpInfoSequence();
        E.PutEquipItem -= OnChangeEquip;
        E.RemoteEquipItem -= OnRemoteEquip;
    }
}
