using DG.Tweening;
using Game.Core.Interface;
using NorroVel.Tools;
using NorroVel.Windows;
using PurrNet;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;
using Client.VContainer;
using Windows;

namespace Game.Core.Draggable
{
/// <summary>
/// Base for drag sources inside scrollable lists. A press becomes an item drag only after the hold
/// time; moving before then is passed on to the parent ScrollRect as a scroll.
/// </summary>
public abstract class ADraggable : MonoHelper, IDraggable, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IAutoInjectable
{
    [SerializeField] protected GraphicRaycaster raycaster;

    /// <summary>The item this drag originates from.</summary>
    protected IHint Item;
    /// <summary>Fixed parent grid used by equip/slot drag flows.</summary>
    protected GridLayoutGroup FixedParentGrid;
    /// <summary>Original parent used to restore the item after drag.</summary>
    protected Transform OriginalParent;
    /// <summary>Canvas group for blocking drag raycasts.</summary>
    protected CanvasGroup CanvasGroup;
    /// <summary>Canvas this draggable belongs to.</summary>
    protected Canvas Canvas;
    /// <summary>Parent scroll rect for drag restore.</summary>
    protected ScrollRect ScrollRect;
    /// <summary>True while this draggable is actually dragging.</summary>
    protected bool IsDragging = false;
    /// <summary>True after the item has been identified as draggable by hold time or drag distance.</summary>
    protected bool DragInitialized = false;
    /// <summary>True while this interaction is treated as a background scroll instead of item drag.</summary>
    protected bool IsScrolling = false;
    /// <summary>Window that owns this draggable, if any.</summary>
    protected BaseWindowAnimatedAlphaMoved Window;
    /// <summary>
    /// Seconds the pointer must stay down before StartDrag marks the item as draggable.
    /// </summary>
    private const float HoldTimeToDrag = 0.35f;
    private GameObject _dragVisual;

    public abstract void OnEndDrag(PointerEventData eventData);

    protected virtual bool UseDragVisualCopy => false;

    protected void Awake()
    {
        base.Awake();
        CanvasGroup = GetComponent<CanvasGroup>();
        // Dragged items are re-parented to, or copied under, the drag layer canvas so they draw
        // above other windows.
        Canvas = WindowsManager.GetCanvas(WindowLayersEnum.Drag);
        Window = GetComponentInParent<BaseWindowAnimatedAlphaMoved>();
        ScrollRect = GetComponentInParent<ScrollRect>();

        Item = GetComponent<IHint>();

        //스킬핫바가 아닌값은 부모에 2차원그리드가 있는지 확인
        if (FixedParentGrid == null)
        {
            FixedParentGrid = GetComponentInParent<GridLayoutGroup>();
        }
        if (raycaster == null)
        {
            // Falls back to the drag canvas raycaster when none was set in the inspector.
            raycaster = Canvas.GetComponent<GraphicRaycaster>();
        }
    }

    /// <summary>
    /// 복제 부유 연출이 필요한 드래그는 복제본 쪽에서 영향을 덜 받도록 한다.
    /// </summary>
    private void ActivateDrag()
    {
        IsDragging = true;
        if (UseDragVisualCopy)
        {
            // With a visual copy the original stays in its grid and only the clone follows the
            // pointer.
            _dragVisual = Instantiate(gameObject, Canvas.transform, true);
            _dragVisual.name = $"{gameObject.name} (Drag Visual)";
            var dragVisualCanvasGroup = _dragVisual.GetComponent<CanvasGroup>();
            if (dragVisualCanvasGroup != null)
            {
                dragVisualCanvasGroup.interactable = false;
                // The clone must not block raycasts, or the drop lookup would hit the clone
                // instead of the target under it.
                dragVisualCanvasGroup.blocksRaycasts = false;
            }
            ADraggable dragVisualDraggable = _dragVisual.GetComponent<ADraggable>();
            if (dragVisualDraggable != null)
            {
                // Disables the clone's own draggable so it ignores pointer events passed to it.
                dragVisualDraggable.enabled = false;
            }
        }
        if (CanvasGroup != null)
        {
            // Stops the dragged object itself from catching the raycast at drop time.
            CanvasGroup.blocksRaycasts = false;
        }
        if (!UseDragVisualCopy)
        {
            transform.SetParent(Canvas.transform, true);
        }
        if (ScrollRect != null)
        {
            // Stops the list from scrolling while an item is dragged.
            ScrollRect.enabled = false;
        }
    }

    /// <summary>
    /// 홀드 시간이 지나기 전에 스크롤이 시작되면 아이템 드래그를 붙잡지 않는다.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Clears state from the last gesture before a new press is classified.
        DragInitialized = false;
        IsDragging = false;
        IsScrolling = false;
        if (ScrollRect != null)
        {
            // Starts the scroll gesture at once, so the list can scroll if the press turns out to
            // be a scroll.
            ScrollRect.OnBeginDrag(eventData);
        }
        // StartDrag runs only if the pointer is held this long without a scroll taking over.
        Invoke(nameof(StartDrag), HoldTimeToDrag);
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// 아이템 판정 전에는 직접 부모 스크롤로 드래그를 넘겨 리스트 스크롤을 살린다.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (IsScrolling)
        {
            if (ScrollRect != null)
            {
                ScrollRect.OnDrag(eventData);
            }
            return;
        }

        // Movement before the hold time means scrolling; the pending StartDrag is cancelled so
        // this gesture never becomes an item drag.
        if (!DragInitialized && eventData.dragging)
        {
            IsScrolling = true;
            CancelInvoke(nameof(StartDrag));
            if (ScrollRect != null)
            {
                ScrollRect.OnDrag(eventData);
            }
            return;
        }

        // The drag is made active on the first move after the hold time, not in StartDrag.
        if (DragInitialized && !IsDragging)
        {
            ActivateDrag();
        }

        if (IsDragging)
        {
            // Moves the clone when one exists, otherwise the object itself.
            Transform target = _dragVisual != null ? _dragVisual.transform : transform;
            target.position = eventData.position;
        }
    }

    public virtual void StartDrag()
    {
        if (IsScrolling)
        {
            return;
        }

        // Remembered here because ActivateDrag re-parents the object to the canvas.
        DragInitialized = true;
        OriginalParent = transform.parent;
    }

    /// <summary>
    /// 클릭, 스크롤, 드래그 취소를 정리하고 원래 부모/스크롤 상태를 복원한다.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        // A release before the hold time ends means no drag.
        CancelInvoke(nameof(StartDrag));
        if (ScrollRect != null)
        {
            ScrollRect.OnEndDrag(eventData);
        }

        // Held long enough but never moved: the item is restored without a drop.
        if (DragInitialized && !IsDragging)
        {
            RestoreAfterCancelledDrag();
        }
        else if (!DragInitialized && !IsScrolling)
        {
            // A click counts only when neither a hold nor a scroll occurred.
            OnShortClick(eventData);
        }
    }

    /// <summary>
    /// 기본 클릭은 힌트를 표시한다. 하위 클래스가 필요 시 오버라이드한다.
    /// </summary>
    protected virtual void OnShortClick(PointerEventData eventData)
    {
        Item.HintClick();
    }

    /// <summary>
    /// 부유 복제본과 캔버스 부모 상태를 되돌린다.
    /// </summary>
    protected void RestoreAfterCancelledDrag()
    {
        // Also resets all three gesture flags, so a later press starts clean.
        DestroyDragVisual();

        if (!UseDragVisualCopy && OriginalParent != null)
        {
            transform.SetParent(OriginalParent, false);
        }


        if (CanvasGroup != null)
        {
            CanvasGroup.blocksRaycasts = true;
        }

        if (ScrollRect != null)
        {
            ScrollRect.enabled = true;
        }

        IsDragging = false;
        DragInitialized = false;
        IsScrolling = false;
    }

    protected void CompleteDrag()
    {
        RestoreAfterCancelledDrag();
    }

    private void DestroyDragVisual()
    {
        if (_dragVisual == null)
        {
            return;
        }
        // Deactivated first so the clone is hidden this frame, as Destroy only removes it at the
        // end of the frame.
        _dragVisual.SetActive(false);
        Destroy(_dragVisual);
        _dragVisual = null;
    }
}
}
