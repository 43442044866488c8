// Stand-in for UnityEngine.RaycastHit: what a ray or sphere cast reports about one hit. The
// Physics stand-in fills it.
namespace UnityEngine
{
    public struct RaycastHit
    {
        // Where the cast met the collider, in world space.
        public Vector3 point { get; set; }

        // The surface normal at the hit point.
        public Vector3 normal { get; set; }

        // How far along the cast the hit lies.
        public float distance { get; set; }

        // The collider that was hit; null for an empty hit.
        public Collider collider { get; internal set; }

        // The hit collider's Rigidbody, or null.
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;

        // The transform of the hit collider's Rigidbody, or of the collider when it has none.
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                var rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }
}
