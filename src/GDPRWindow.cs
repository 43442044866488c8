/*
 * Shows the terms-and-privacy consent panel with a half-second fade, reports the show and the
 * accept to analytics, and raises OnGdprWindowAccept once the fade-out after accepting has
 * finished. The button and the link handler are wired only after the fade-in completes and unwired
 * as soon as hiding starts.
 */
using System;
using DG.Tweening;
using NorroVel.Analytics;
using UnityEngine;
using UnityEngine.UI;
using NorroVel.Tools;

public class GDPRWindow : MonoBehaviour, IGdprPlatformView
{
    public event Action OnGdprWindowAccept;

    [SerializeField]
    private Button _accept;
    [SerializeField]
    private TMProLinker _rules;
    [SerializeField]
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// Called when the fade-in completes, so clicks during the fade-in are not handled.
    /// </summary>
    private void OnShowed()
    {
        _accept.onClick.AddListener(AcceptGDPRInner);
        _rules.OnLink += OpenLink;
    }

    public void OnStartHide()
    {
        // Clearing listeners before the fade-out keeps a second click from triggering another
        // accept.
        _accept.onClick.RemoveAllListeners();
        _rules.OnLink -= OpenLink;
    }

    public void Show()
    {
        AnalyticsManager.TermsAndPrivacyShow();
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_canvasGroup.DOFade(1f, 0.5f));
        sequence.OnComplete(OnShowed);
    }

    private void OpenLink(string id)
    {
        // Maps the link id from the rules text to the page to open; unknown ids do nothing.
        switch(id)
        {
            case "terms":
                Application.OpenURL("");  
                break;
            case "privacy":
                Application.OpenURL("");
                break;
        }
    }

    private void AcceptGDPRInner()
    {
        AnalyticsManager.TermsAndPrivacyAction("accept");
        Close(OnGdprWindowAccept);
    }

    private void Close(Action endCallback)
    {
        OnStartHide();
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_canvasGroup.DOFade(0f, 0.5f));
        sequence.AppendCallback(()=>
        {
            // Raised only after the 0.5 second fade to transparent, so subscribers see the window
            // already hidden.
            endCallback?.Invoke();
        });
    }
}
