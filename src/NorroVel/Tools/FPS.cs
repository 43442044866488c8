/*
 * Once a second, starting one second after Start, computes frames per second from the last frame's
 * unscaled delta and shows it in the text if one is assigned.
 */
using TMPro;
using UnityEngine;

namespace NorroVel.Tools
{
    public class FPS : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private float _fps;

        private void Start()
        {
            InvokeRepeating(nameof(RefreshFps), 1, 1);
        }

        private void RefreshFps()
        {
            // Uses a single frame's delta, not an average: a 0.02 s frame gives 50.0.
            _fps = 1 / Time.unscaledDeltaTime;
            if (_text)
            {
                _text.text = $"FPS: {_fps:F1}";
            }
        }
    }
}
