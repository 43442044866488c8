/*
 * Plays a looping 3D ambient clip for one location. Awake sets fixed spatial settings and a custom
 * rolloff curve on the AudioSource, applies the music volume and subscribes to settings changes,
 * which OnDestroy undoes. Start picks the night or day clip from the shared AudioHelper by the
 * sky's current day state and plays it. The gizmo methods draw the source's maximum distance as a
 * sphere.
 */
using Data;
using UnityEngine;

namespace Sound
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioLoaderBackLocation : MonoBehaviour
    {
        [SerializeField] private SFXBackSoundLocation location;
        
        [Header("Gizmos")]
        [SerializeField] private bool showArea;
        [SerializeField] private Color areaColor;
        
        private AudioSource _audioSource;
        
        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            _audioSource.spatialBlend = 1f;
            _audioSource.rolloffMode = AudioRolloffMode.Custom;
            _audioSource.minDistance = 5f;
            _audioSource.spread = 360f;
            _audioSource.dopplerLevel = 0f;
            _audioSource.loop = true;
            
            // Curve time is distance as a fraction of maxDistance: full volume at the source, 0.3
            // at half way, 0.05 at 90 percent and silence at the edge.
            AnimationCurve volumeCurve = new AnimationCurve(new Keyframe[]
            {
                new Keyframe(0f, 1f),
                new Keyframe(0.5f, 0.3f),
                new Keyframe(0.9f, 0.05f),
                new Keyframe(1f, 0f)
            });
            
            _audioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, volumeCurve);
            
            ApplySettings();
            AppData.OnChangeSettings += OnChangeSettings;
        }

        private void OnChangeSettings()
        {
            ApplySettings();
        }

        private void ApplySettings()
        {
            // A slider value of 7 gives volume 0.7.
            _audioSource.volume = AppData.MusicSlider / 10f;
        }
        
        private void Start()
        {
            OnChangeSettings();
            bool isDay = TOD_Sky.Instance.IsDay;
            _audioSource.clip = AudioGameManager.Instance.AudioHelper.GetClip(location, !isDay);
            _audioSource.Play();
        }
        
        private void OnDrawGizmosSelected()
        {
            // When showArea is set, OnDrawGizmos draws the sphere in areaColor at all times, so
            // this fixed translucent sphere appears only for selected objects with showArea off.
            if(showArea) return;
            _audioSource = GetComponent<AudioSource>();
            if (!_audioSource) return;
            
            Gizmos.color = new Color(0f, 0.5f, 0.5f, 0.3f);
            Gizmos.DrawSphere(transform.position, _audioSource.maxDistance);
        }
        
        private void OnDrawGizmos()
        {
            if(!showArea) return;
            _audioSource = GetComponent<AudioSource>();
            if (!_audioSource) return;
            
            Gizmos.color = areaColor;
            Gizmos.DrawSphere(transform.position, _audioSource.maxDistance);
        }

        private void OnDestroy()
        {
            AppData.OnChangeSettings -= OnChangeSettings;
        }
    }
}
