/*
 * Makes this object follow the object tagged Player, easing toward a point height above and
 * distance behind it in the target's local space, and turning to face it.
 */
using UnityEngine;

namespace Player.Camera
{
    public class MouseMove : MonoBehaviour
    {
        [SerializeField] private float distance = 4f;
        [SerializeField] private float height = 10f;
        [SerializeField] private float damping = 1f;
        [SerializeField] private bool  smoothRotation = true;
        [SerializeField] private float rotationDamping = 10f;
        private Transform target;

        void Start ()
        {
            target = GameObject.FindGameObjectWithTag("Player").transform;
        }

        void Update()
        {
            // Position
            var wantedPosition = target.TransformPoint(0, height, -distance);
            // The easing depends on frame rate: each frame covers deltaTime × damping of the
            // remaining gap, about 1.7% at 60 fps with damping 1.
            transform.position = Vector3.Lerp (transform.position, wantedPosition, Time.deltaTime * damping);
            
            // Rotation
            if (smoothRotation)
            {
                var wantedRotation = Quaternion.LookRotation(target.position - transform.position, target.up);
                transform.rotation = Quaternion.Slerp (transform.rotation, wantedRotation, Time.deltaTime * rotationDamping);
            }
            else transform.LookAt (target, target.up);
        }
    }
}
