// Stand-in for UnityEngine.Light and UnityEngine.ParticleSystem: plain effect components. A light
// is a switch; a particle system keeps whether it is playing or paused (with its child systems)
// and emits nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        bool m_PlayOnAwake = true;
        [System.NonSerialized] bool m_Playing;
        [System.NonSerialized] bool m_Paused;
        [System.NonSerialized] bool m_AwakePlayed;

        public bool isPlaying => m_Playing && !m_Paused;

        public bool isPaused => m_Paused;

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (!ps.m_Playing) continue;
                ps.m_Paused = true;
            }
        }

        // As Unity's: a system set to play on awake starts the first time its object is active.
        internal override void OnComponentEnable()
        {
            if (m_AwakePlayed) return;
            m_AwakePlayed = true;
            if (m_PlayOnAwake) m_Playing = true;
        }

        ParticleSystem[] Systems(bool withChildren)
            => withChildren && m_GameObject != null
                ? m_GameObject.GetComponentsInChildren<ParticleSystem>(true)
                : new[] { this };
    }
}
