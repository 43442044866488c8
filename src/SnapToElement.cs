/*
 * Snaps a ScrollRect's content to whole element steps when a drag ends, for either a vertical or a
 * horizontal layout. Init reads the step size from the first child plus the layout spacing, so it
 * needs children laid out, and equal sizes, before dragging.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SnapToElement : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public ScrollRect scrollRect;
    public RectTransform content;
    public float snapSpeed = 1000f;
    public bool isVertical = true;
    private bool isDragging = false;
    private float elementSize;
    private float spacing;
    /// <summary>
    /// Stays at zero until the first drag ends, so Update holds the content at the origin until
    /// then.
    /// </summary>
    private Vector2 targetPosition;

    public void Init()
    {
        var layout = content.GetComponent<LayoutGroup>();
        if (layout is VerticalLayoutGroup verticalLayout)
        {
            spacing = verticalLayout.spacing;
            if (content.childCount > 0)
                elementSize = content.GetChild(0).GetComponent<RectTransform>().rect.height + spacing;
        }
        else if (layout is HorizontalLayoutGroup horizontalLayout)
        {
            spacing = horizontalLayout.spacing;
            if (content.childCount > 0)
                elementSize = content.GetChild(0).GetComponent<RectTransform>().rect.width + spacing;
        }
        else
        {
            Debug.LogError("Content must have a VerticalLayoutGroup or HorizontalLayoutGroup.");
        }
    }
    private void Update()
    {
        if (!isDragging)
        {
            // Sets the position directly each frame, so the content jumps to the target instead of
            // moving toward it.
            content.anchoredPosition = targetPosition;
        }
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;

        // Horizontal x is negated because scrolling forward moves content left; with a step of 110
        // and y = 340, 340 / 110 ≈ 3.09 rounds to index 3.
        int elementIndex = Mathf.RoundToInt((isVertical ? content.anchoredPosition.y : -content.anchoredPosition.x) / elementSize);
        // Clamping keeps the index within the existing children, so overscroll snaps to the first
        // or last element.
        elementIndex = Mathf.Clamp(elementIndex, 0, content.childCount - 1);

        // Index 3 with a step of 110 gives 330, the snapped offset.
        float snappedPosition = elementIndex * elementSize;
        if (isVertical)
        {
            targetPosition = new Vector2(content.anchoredPosition.x, snappedPosition);
        }
        else
        {
            targetPosition = new Vector2(-snappedPosition, content.anchoredPosition.y);
        }
    }
}
