/*
 * Lets a UI element be dragged with the pointer by shifting its anchored position by each drag
 * delta. The element is half-transparent and ignores raycasts while it is being dragged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Handles drag-drop behavior for HP/MP panels
/// ระบบลากปุ่ม HP/MP ไปมาที่ Canvas
/// </summary>
public class UIDragDropHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private RectTransform rectTransform;
    private Canvas canvas;
    private CanvasGroup canvasGroup;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        canvasGroup = GetComponent<CanvasGroup>();
        
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Turning raycasts off lets objects under the dragged element receive pointer events
        // during the drag.
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0.6f;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (canvas == null)
            return;

        // Dividing by scaleFactor converts screen pixels into canvas units, so the element tracks
        // the pointer on a scaled canvas.
        rectTransform.anchoredPosition += eventData.delta / canvas.scaleFactor;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;
    }
}
