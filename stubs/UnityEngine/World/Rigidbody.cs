// Stand-in for UnityEngine.Rigidbody and CollisionDetectionMode: a plain body. Its settings are
// kept and read back; nothing is simulated (no gravity or forces move it). MovePosition puts the
// object at the position at once. A Rigidbody still matters to the trigger pass: a trigger pair
// reports only when one side has a Rigidbody or is a CharacterController, as in Unity.
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    public partial class Rigidbody : Component
    {
        internal bool m_IsKinematic;
        internal bool m_UseGravity = true;
        internal bool m_FreezeRotation;
        internal Vector3 m_Velocity;
        internal CollisionDetectionMode m_CollisionDetectionMode;

        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool freezeRotation { get => m_FreezeRotation; set => m_FreezeRotation = value; }
        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetectionMode; set => m_CollisionDetectionMode = value; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void MovePosition(Vector3 position) => transform.position = position;
    }
}
