/*
 * Turns Unity EventSystem pointer callbacks on this object into C# events. Each of the five
 * handlers forwards to one event and passes a UIEventArgs whose Info is the object's name, a colon
 * and the event type, such as "Button: Click".
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIEventRaiser : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler,
    IPointerEnterHandler, IPointerExitHandler {
    public event EventHandler<UIEventArgs> Click;
    public event EventHandler<UIEventArgs> PointerDown;
    public event EventHandler<UIEventArgs> PointerUp;
    public event EventHandler<UIEventArgs> PointerEnter;
    public event EventHandler<UIEventArgs> PointerExit;

    public void OnPointerClick(PointerEventData eventData) {
        RaiseEvent(Click, "Click");
    }

    public void OnPointerDown(PointerEventData eventData) {
        RaiseEvent(PointerDown, "PointerDown");
    }

    public void OnPointerUp(PointerEventData eventData) {
        RaiseEvent(PointerUp, "PointerUp");
    }

    public void OnPointerEnter(PointerEventData eventData) {
        RaiseEvent(PointerEnter, "PointerEnter");
    }

    public void OnPointerExit(PointerEventData eventData) {
        RaiseEvent(PointerExit, "PointerExit");
    }

    /// <summary>
    /// The null-conditional call skips raising when nothing is subscribed. The PointerEventData is
    /// not passed on, so subscribers get only the text.
    /// </summary>
    private void RaiseEvent(EventHandler<UIEventArgs> eventHandler, string eventType) {
        eventHandler?.Invoke(this, new UIEventArgs($"{gameObject.name}: {eventType}"));
    }
}

/// <summary>
/// Holds a read-only info string that is set once at construction.
/// </summary>
public class UIEventArgs : EventArgs {
    public UIEventArgs(string info) {
        Info = info;
    }

    public string Info { get; }
}
