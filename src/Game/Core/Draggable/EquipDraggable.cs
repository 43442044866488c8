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
/// 장비에 착용한 아이템에만 있는 클래스
/// </summary>
public class EquipDraggable : ADraggable
{
	protected new void Awake()
	{
		base.Awake();
		// Replaces the base raycaster so drops are looked up on the fullscreen layer, where the
		// bag popup is checked.
		raycaster = WindowsManager.GetCanvasGraphicRaycaster(WindowLayersEnum.Fullscreen);
	}
	/// <summary>
	/// 가방 위에서 놓으면 장비를 해제하고, 아니면 원래 자리로 되돌린다.
	/// </summary>
	/// <param name="eventData"></param>
	public override void OnEndDrag(PointerEventData eventData)
	{
		if (IsScrolling)
		{
			// The gesture was a scroll; it is only passed on to the list.
			ScrollRect?.OnEndDrag(eventData);
			return;
		}

		if (IsDragging == false)
		{ return; }

		CanvasGroup.blocksRaycasts = true;
		if (ScrollRect != null)
		{
			ScrollRect.enabled = true;
		}

		//드래그 해제/가방에 도착한 경우
		var popup = UIUtils.GetComponentUnderPointer<PopupsBag>(eventData, UnityEngine.EventSystems.EventSystem.current, out var isBagMode, raycaster);
		// Unequips only when the pointer is over a bag popup in bag mode.
		if (popup != null && isBagMode)
		{
			//장비에서 가방으로 해제
			SetEquipItem();
		}
		else
		{
			//원래 자리로 되돌아감
			transform.SetParent(OriginalParent, false);
		}
		IsDragging = false;
	}

	//장비 착용 해제
	void SetEquipItem()
	{
		// 1. 현재 오브젝트를 원래 위치로 이동
		transform.SetParent(OriginalParent, false);

		// Passing false takes the item off; the object has already been moved back to its slot.
		GameManager.I.EquipService.EquipmentItem((Item as BagItem)?.item, false);
	}

}
}
