/*
 * Adds double-click consumption and drop routing for inventory items on top of the base drag
 * handling. A short left click on a bag item is checked for a double click only when the item has
 * a positive amount and a non-Null bottle type. A second click from the same pointer, close enough
 * and soon enough, asks the injected registry's consumable handler to use the item. On release,
 * the end handler finds the grid under the pointer, or the shop's own drop grid, then tries the
 * action bar. After that, a drop falls through to discarding, equipping, or handing the item to a
 * shop or warehouse.
 */
using Game.Core.Interface;
using Game.Slot.Enum;
using NorroVel.Tools;
using NorroVel.Windows;
using PurrNet;
using UI.Popups;
using UI.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;
using Client.VContainer;

namespace Game.Core.Draggable
{
/// <summary>
/// 아이템용 드래그앤 드롭 Class
/// </summary>
public class ItemDraggable : ADraggable
{
	private const float DOUBLE_CLICK_SECONDS = 0.3f;
	/// <summary>
	/// Negative infinity means no first click is pending, because now minus it is positive infinity
	/// and never passes the 0.3 second check.
	/// </summary>
	private float _lastClickTime = float.NegativeInfinity;
	private Vector2 _lastClickPosition;
	private int _lastPointerId;

	/// <summary>
	/// Injected as a property and null-checked before use, so without injection a double click only
	/// records the click.
	/// </summary>
	[Inject]
	public Helpers.ActionBarEntryHandlerRegistry HandlerRegistry { get; set; }

	/// <summary>
	/// 더블클릭은 계약된 엔트리 핸들러에게 소비 요청을 위임한다.
	/// </summary>
	protected override void OnShortClick(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}

		// Items outside the bag window, hints that are not bag items, empty stacks and Null
		// bottles show the base hint and clear any pending first click.
		if (!(Window is PopupsBag) || !(Item is BagItem bagItem)
		    || bagItem.item is not { item_amount: > 0 } || bagItem.item.typeBottle == BottleType.Null)
		{
			ResetDoubleClickTimer();
			base.OnShortClick(eventData);
			return;
		}

		float now = Time.unscaledTime;
		// The event system's drag threshold is in pixels, with 10 when none exists; it is compared
		// squared, so a threshold of 10 accepts positions up to 100 squared pixels apart.
		var sameClickTarget = UnityEngine.EventSystems.EventSystem.current != null
			? UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold
			: 10;
		var isDoubleClick = now - _lastClickTime <= DOUBLE_CLICK_SECONDS
			&& _lastPointerId == eventData.pointerId
			&& (eventData.position - _lastClickPosition).sqrMagnitude <= sameClickTarget * sameClickTarget;
		// A detected double click clears the timer, so clicks at 1.00, 1.20 and 1.35 count as
		// single, double, single rather than firing twice.
		_lastClickTime = isDoubleClick ? float.NegativeInfinity : now;
		_lastClickPosition = eventData.position;
		_lastPointerId = eventData.pointerId;

		if (!isDoubleClick)
		{
			base.OnShortClick(eventData);
			return;
		}

		// Consumption happens only if the consumable handler exists and accepts this bag item; the
		// request is an action bar slot keyed by the item's entry id.
		if (HandlerRegistry != null
		    && HandlerRegistry.TryGet(SaveData.DataStorage.ActionBarEntryType.Consumable, out var handler)
		    && handler.CanPlace(bagItem))
		{
			handler.TryUse(new SaveData.DataStorage.ActionBarSlot
			{
				entryType = SaveData.DataStorage.ActionBarEntryType.Consumable,
				entryId = bagItem.EntryId,
			}, gameObject);
		}
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		ResetDoubleClickTimer();
		base.OnBeginDrag(eventData);
	}

	/// <summary>
	/// StartDrag fires from the hold timer, so clearing here stops a long press from pairing with
	/// an earlier click.
	/// </summary>
	public override void StartDrag()
	{
		ResetDoubleClickTimer();
		base.StartDrag();
	}

	/// <summary>
	/// Clearing on disable keeps a stale click from pairing after the window is reopened.
	/// </summary>
	private void OnDisable()
	{
		ResetDoubleClickTimer();
	}

	private void ResetDoubleClickTimer()
	{
		_lastClickTime = float.NegativeInfinity;
	}

	/// <summary>
	/// The fullscreen canvas raycaster replaces the drag canvas one for finding drop targets.
	/// </summary>
	protected new void Awake()
	{
		base.Awake();
		raycaster = WindowsManager.GetCanvasGraphicRaycaster(WindowLayersEnum.Fullscreen);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if (IsScrolling)
		{
			ScrollRect?.OnEndDrag(eventData);
			return;
		}

		if (IsDragging == false)
		{ return; }

		GridLayoutGroup gridFinded;
		bool isGridSetItem;
		// For the shop, any grid it resolves counts as a grid drop.
		if (Window is PopupSellersShop shopPopup)
		{
			gridFinded = shopPopup.ResolveDropGrid(eventData.position);
			isGridSetItem = gridFinded != null;
		}
		else
		{
			gridFinded = UIUtils.GetComponentUnderPointer<GridLayoutGroup>(eventData, UnityEngine.EventSystems.EventSystem.current,
				out isGridSetItem, raycaster);
		}

		// 단축바 그리드 위로 드롭 → 단축바에 등록.
		if (Window is PopupsBag && gridFinded != null
		    && Helpers.ActionBarPanel.I != null && Helpers.ActionBarPanel.I.IsActionBarGrid(gridFinded))
		{
			// The item goes back to its original parent first; if hotbar registration fails, the
			// later branches still run with this grid.
			transform.SetParent(OriginalParent, false);

			if ((Item as BagItem)?.AddItemToBottleHotBar(gridFinded.transform) == true)
			{
				CanvasGroup.blocksRaycasts = true;
				if (ScrollRect != null)
				{
					ScrollRect.enabled = true;
				}
				IsDragging = false;
				return;
			}
		}

		//드래그 해제된 경우
		if (IsDropItem(gridFinded) && isGridSetItem == false)
		{
			// Discarding needs the bag window, no grid under the pointer and no grid hit.
			SetDropItem();
		}
		//장비를 그리드에 탈착한 경우
		else if (IsEquipItem(gridFinded))
		{
			SetEquipItem();
		}
		//그리드에 저장한 경우
		else
		{
			// Every other case lands here, including a null grid in windows other than the bag.
			SetSaleItem(gridFinded);
		}

		CanvasGroup.blocksRaycasts = true;
		if (ScrollRect != null)
		{
			ScrollRect.enabled = true;
		}
		IsDragging = false;
	}

	bool IsEquipItem(GridLayoutGroup grid)
	{
		//장비를 착용할수 있는 그리드
		if (grid?.GetComponent<UIEquipGrid>())
		{
			// A hint that is not a bag item on an equip grid still counts as equipping.
			if (Item is not BagItem item)
			{
				return true;
			}

			//장비가 아닌 경우
			if (item.item.equipmentType == (byte)EquipmentType.Null)
				return false;

			return true;
		}

		return false;
	}

	/// <summary>
	/// 인벤토리에서 그리드를 벗어났다면 버리는놈인지 확인
	/// </summary>
	/// <param name="grid"></param>
	/// <returns></returns>
	bool IsDropItem(GridLayoutGroup grid)
	{
		//아이템을 들고 가방 그리드 밖으로 나가 드래그 해제한 경우
		if (Window is PopupsBag && grid == null)
		{
			return true;
		}

		return false;
	}

	void SetEquipItem()
	{
		// 1. 현재 오브젝트를 원래 위치로 이동
		transform.SetParent(OriginalParent, false);

		// 아이템 착용
		GameManager.I.EquipService.EquipmentItem((Item as BagItem)?.item, true);
	}
	//판매아이템을 설정
	void SetSaleItem(GridLayoutGroup grid)
	{
		var popup = grid?.GetComponentInParent<BaseWindow>();

		// Dropping onto a grid with the same name as the starting grid only returns the item.
		if (popup == null || grid.name == FixedParentGrid.name)
		{
			transform.SetParent(OriginalParent, false);
			return;
		}

		if (popup is PopupSellersShop shopPopup)
		{
			transform.SetParent(OriginalParent, false);
			var sellItem = (Item as BagItem)?.item;
			// The shop gets the item, target grid and trade key, with 0 when no key is available.
			shopPopup.HandleDroppedItem(sellItem, grid, (Item as BagItem)?.TradeEntryKey ?? 0);
			return;
		}

		if (popup is PopupWarehouse warehousePopup)
		{
			//창고에서 등록된 값 가져오기
			transform.SetParent(OriginalParent, false);
			var item = (Item as BagItem)?.item;
			// The warehouse is notified through the change event with the target grid's name.
			E.OnChangeSaleItem(item, grid.name);
		}
		else
		{
			//그 외 팝업인 경우
			transform.SetParent(OriginalParent, false);
		}
	}


	void SetDropItem()
	{
		// Drag state and parent are restored before the bag item's drop handling runs.
		RestoreAfterCancelledDrag();
		if (Item is BagItem bagItem)
		{
			bagItem.OnDropItem();
		}
	}
}
}
