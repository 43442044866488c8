/*
 * Hides the named layers from the Camera on the same object by clearing their bits in its culling
 * mask once, at Start.
 */
using UnityEngine;

namespace Player.Camera
{
    public class CameraIgnore : MonoBehaviour
    {
        [Tooltip("Список слоёв, которые нужно скрыть у этой камеры")]
        [SerializeField] private string[] layersToHide;
        
        private void Start()
        {
            var cameraSelf = GetComponent<UnityEngine.Camera>();

            foreach (var layerName in layersToHide)
            {
                var layerIndex = LayerMask.NameToLayer(layerName);
                if (layerIndex != -1)
                {
                    // Clears one bit: for layer 8 that is ~(1 << 8), which removes 256 from the
                    // mask and leaves other layers as they were.
                    cameraSelf.cullingMask &= ~(1 << layerIndex);
                }
                else
                {
                    Debug.LogWarning($"[CameraLayerHider] Слой '{layerName}' не найден.");
                }
            }
        }
    }
}
