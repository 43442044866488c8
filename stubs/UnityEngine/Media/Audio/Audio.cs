// Stand-in for UnityEngine.AudioSource and UnityEngine.AudioClip: plain audio that keeps its
// settings and its playback state. Nothing is heard, but a source plays for the clip's length
// (in real, unscaled time, times its pitch): isPlaying is true after Play until the clip has
// run out (a looping source goes round), or until Stop; a source with no clip never plays.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public enum AudioSourceCurveType
    {
        CustomRolloff = 0,
        SpatialBlend = 1,
        ReverbZoneMix = 2,
        Spread = 3,
    }

    public class AudioClip : Object
    {
        // Seconds of sound (set by the asset).
        float m_Length;

        AudioClip() { }

        public float length => m_Length;
    }

    public class AudioSource : Behaviour, IMediaTicker
    {
        AudioClip m_Clip;
        float m_Volume = 1f;
        float m_Pitch = 1f;
        bool m_Loop;
        bool m_Mute;
        bool m_PlayOnAwake = true;
        float m_SpatialBlend;
        AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        float m_MinDistance = 1f;
        float m_MaxDistance = 500f;
        float m_Spread;
        float m_DopplerLevel = 1f;
        [NonSerialized] AnimationCurve m_CustomRolloff;

        [NonSerialized] bool m_Playing;
        [NonSerialized] bool m_Paused;
        [NonSerialized] float m_Time;

        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                // A new clip ends what was playing.
                if (!ReferenceEquals(value, m_Clip)) StopPlayback();
                m_Clip = value;
            }
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => m_Pitch;
            set => m_Pitch = Mathf.Clamp(value, -3f, 3f);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool mute
        {
            get => m_Mute;
            set => m_Mute = value;
        }

        public float spatialBlend
        {
            get => m_SpatialBlend;
            set => m_SpatialBlend = Mathf.Clamp01(value);
        }

        public AudioRolloffMode rolloffMode
        {
            get => m_RolloffMode;
            set => m_RolloffMode = value;
        }

        public float minDistance
        {
            get => m_MinDistance;
            set => m_MinDistance = Math.Max(0f, value);
        }

        public float maxDistance
        {
            get => m_MaxDistance;
            set => m_MaxDistance = Math.Max(0.01f, value);
        }

        public float spread
        {
            get => m_Spread;
            set => m_Spread = Mathf.Clamp(value, 0f, 360f);
        }

        public float dopplerLevel
        {
            get => m_DopplerLevel;
            set => m_DopplerLevel = Mathf.Clamp(value, 0f, 5f);
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            // Only the custom rolloff curve is kept; a SpatialBlend, ReverbZoneMix or Spread curve
            // is dropped here, whereas Unity stores and applies each of them.
            if (type == AudioSourceCurveType.CustomRolloff) m_CustomRolloff = curve;
        }

        // Sounding now: played, not paused, not yet run out.
        public bool isPlaying => m_Playing && !m_Paused;

        // Seconds into the clip.
        public float time
        {
            get => m_Time;
            set
            {
                float length = m_Clip != null ? m_Clip.length : 0f;
                m_Time = Mathf.Clamp(value, 0f, length);
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            m_Time = 0f;
            m_Paused = false;
            m_Playing = m_Clip != null;
            if (m_Playing) MediaClock.Add(this);
        }

        public void Stop() => StopPlayback();

        public void Pause()
        {
            if (m_Playing) m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            if (m_Playing) MediaClock.Add(this);
        }

        void StopPlayback()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
        }

        internal override void OnComponentEnable()
        {
            if (m_PlayOnAwake && m_Clip != null) Play();
        }

        internal override void OnComponentDisable() => StopPlayback();

        bool IMediaTicker.Tick()
        {
            if (!m_Playing || m_Paused || m_Destroyed) return false;
            if (m_Clip == null)
            {
                StopPlayback();
                return false;
            }
            float length = m_Clip.length;
            // A negative pitch still moves time forward here, by its magnitude, while Unity plays
            // the clip backwards.
            m_Time += Time.unscaledDeltaTime * Math.Abs(m_Pitch);
            if (m_Time < length) return true;
            if (m_Loop && length > 0f)
            {
                m_Time %= length;
                return true;
            }
            StopPlayback();
            return false;
        }
    }
}
