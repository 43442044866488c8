/*
 * Drags skill entries as a floating copy on the drag canvas while the original stays in its list.
 * A non-passive skill from the skills popup that is released over an action bar grid is added to
 * the skill hotbar. All other drops just destroy the copy and reset drag, scroll and raycast
 * state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;
using Client.VContainer;
using UI.Popups;
using UI.Item;
using NorroVel.Windows;
using Game.Skill;
using Game.Skill.Enum;
using Helpers;
using UI.Utils;

namespace Game.Core.Draggable
{
/// <summary>
/// Drag and drop for Skill
/// </summary>
public class SkillDraggable : ADraggable
{
    [SerializeField] private SkillItem skillItem;

    protected override bool UseDragVisualCopy => true;

	protected new void Awake()
    {
        base.Awake();
        // The current scene's root raycaster finds drop targets; it is null when there is no
        // current scene.
        raycaster = Navigation.NavigationService.GetCurrentScene()?.RootRaycaster;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (IsScrolling)
        {
            if (ScrollRect != null)
            {
                ScrollRect.OnEndDrag(eventData);
            }
            return;
        }

        if (!IsDragging) return;

        CanvasGroup.blocksRaycasts = true;

        if (ScrollRect != null)
        {
            ScrollRect.enabled = true;
        }

        var grid = UIUtils.GetComponentUnderPointer<GridLayoutGroup>(
            eventData,
            UnityEngine.EventSystems.EventSystem.current,
            out var isGrid,
            raycaster
         );

        // Entries rejected here, including passive skills, are put back without touching the
        // hotbar.
        if (!IsSkillItem())
        {
            RestoreAfterCancelledDrag();
            return;
        }

		if (IsValidSkillHotBarGrid(grid))
		{
			bool isSuccess = (Item as SkillItem)?.AddItemToSkillHotBar(grid.transform) ?? false;
			// Drag state is cleared whether or not the hotbar accepted the skill.
			CompleteDrag();
			return;
		}

		//퀵슬롯이 아닌곳에 넣는다면.
		CompleteDrag();
	}

    /// <summary>
    /// The check fails when there is no owning window, the skill is passive, or the window is not
    /// the skills popup.
    /// </summary>
    private bool IsSkillItem()
    {
        // 스킬 팝업이 없으면 false
        if (Window == null)
        {
            return false;
        }

		//패시브는 버린다.
		if (Item is SkillItem draggedSkill && draggedSkill.Type == SkillType.Passive)
        {
            return false;
        }
        // 스킬 팝업이 아니면 false
        if (Window as PopupSkills == null)
        {
            return false;
        }
        return true;
    }

	/// <summary>
	/// 놓은 그리드가 단축바 그리드인지 확인한다.
	/// </summary>
	private static bool IsValidSkillHotBarGrid(UnityEngine.UI.GridLayoutGroup grid)
	{
		var panel = ActionBarPanel.I;
		// The grid must be non-null and recognised by the action bar panel.
		return grid != null && panel != null && panel.IsActionBarGrid(grid);
	}
}
}
