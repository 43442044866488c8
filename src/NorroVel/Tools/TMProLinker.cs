/*
 * Turns clicks on TextMeshPro link tags into an OnLink event that carries the link's ID string.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorroVel.Tools
{
    [RequireComponent(typeof(TMP_Text))]
    public class TMProLinker : MonoBehaviour, IPointerClickHandler
    {
        public event Action<string> OnLink;

        [SerializeField] 
        protected bool _useOverlayCanvas;

        public void OnPointerClick(PointerEventData eventData)
        {
            var textMeshPro = GetComponent<TMP_Text>();
            // Overlay canvases need a null camera for hit testing; otherwise the shared
            // OnceOnScene camera is used. A result of -1 means the click hit no link.
            var linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshPro,
                (Vector3)eventData.position,
               _useOverlayCanvas ? null : OnceOnScene.Camera);

            if (linkIndex != -1) 
            {
                var link = textMeshPro.textInfo.linkInfo[linkIndex];
                OnLink?.Invoke(link.GetLinkID());
            }
        }
    }
}
