/*
 * Finds the nearest component of type T on or above the object under the pointer. It tries three
 * sources in order: the event's current raycast, then an optional fallback raycaster, then a
 * raycast across the whole event system. isOverUI reports whether the pointer is treated as being
 * over UI. When the current raycast is valid but has no T, the search falls through to the later
 * sources.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Utils
{
    public static class UIUtils
    {
        public static T GetComponentUnderPointer<T>(PointerEventData eventData, EventSystem eventSystem, out bool isOverUI,
            GraphicRaycaster fallbackRaycaster = null)
            where T : Component
        {
            isOverUI = false;
            var hits = new List<RaycastResult>();

            if (eventData.pointerCurrentRaycast.isValid)
            {
                isOverUI = true;

                T currentComponent = eventData.pointerCurrentRaycast.gameObject?.GetComponentInParent<T>();
                if (currentComponent != null)
                {
                    return currentComponent;
                }
            }

            if (fallbackRaycaster != null)
            {
                fallbackRaycaster.Raycast(eventData, hits);
            }

            // The event-system raycast runs only when the fallback raycaster was not given or
            // returned no hits.
            if (hits.Count == 0 && eventSystem != null)
            {
                eventSystem.RaycastAll(eventData, hits);
            }

            isOverUI = hits.Count > 1;

            return hits
                .Select(hit => hit.gameObject?.GetComponentInParent<T>())
                .FirstOrDefault(component => component != null);
        }
    }
}
