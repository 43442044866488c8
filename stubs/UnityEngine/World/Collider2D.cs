// Stand-in for UnityEngine.Collider2D: plain. There is no 2D physics, so it takes part in no
// query and raises no OnTrigger*2D; it keeps isTrigger for code that reads it.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal bool m_IsTrigger;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
    }
}
