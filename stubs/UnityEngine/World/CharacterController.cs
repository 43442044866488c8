// Stand-in for UnityEngine.CharacterController, CollisionFlags and ControllerColliderHit: a
// capsule (centre, height, radius along the object's Y) that Move walks through the world with
// simple collision: the motion is split into steps no longer than half the radius, and after each
// step the capsule (grown by skinWidth) is pushed out of every non-trigger collider it overlaps
// (ground-like contacts push straight up, so it does not slide down slopes). Colliders under the
// controller's own transform, ignored layers and ignored pairs do not block it. A contact below
// sets CollisionFlags.Below and isGrounded, one above Above, others Sides; each collider touched
// gets OnControllerColliderHit on the controller's scripts. stepOffset and slopeLimit are only
// kept (no stair climbing, no slope limit). The controller is itself a collider that rays, overlaps
// and triggers see.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
        public float moveLength { get; internal set; }
    }

    public class CharacterController : Collider
    {
        internal Vector3 m_Center;
        internal float m_Radius = 0.5f;
        internal float m_Height = 2f;
        internal float m_SlopeLimit = 45f;
        internal float m_StepOffset = 0.3f;
        internal float m_SkinWidth = 0.08f;
        internal float m_MinMoveDistance = 0.001f;
        [NonSerialized] internal bool m_IsGrounded;
        [NonSerialized] internal Vector3 m_Velocity;
        [NonSerialized] internal CollisionFlags m_CollisionFlags;

        // Contacts within this distance count as touching without being pushed.
        const float ContactTolerance = 0.01f;

        public Vector3 center { get => m_Center; set { m_Center = value; ShapeChanged(); } }
        public float radius { get => m_Radius; set { m_Radius = value; ShapeChanged(); } }
        public float height { get => m_Height; set { m_Height = value; ShapeChanged(); } }
        public float slopeLimit { get => m_SlopeLimit; set => m_SlopeLimit = value; }
        public float stepOffset { get => m_StepOffset; set => m_StepOffset = value; }
        public float skinWidth { get => m_SkinWidth; set => m_SkinWidth = value; }
        public float minMoveDistance { get => m_MinMoveDistance; set => m_MinMoveDistance = value; }

        // Whether the last Move touched something below.
        public bool isGrounded => m_IsGrounded;

        // The movement of the last Move per second.
        public Vector3 velocity => m_Velocity;

        public CollisionFlags collisionFlags => m_CollisionFlags;

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation, Vector3 scale)
            => CapsuleCollider.CapsuleShape(position, rotation, scale, m_Center, m_Radius, m_Height, 1);

        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            var tr = transform;
            var start = tr.position;
            float length = motion.magnitude;
            if (length < m_MinMoveDistance)
            {
                m_Velocity = Vector3.zero;
                return m_CollisionFlags;
            }

            var rotation = tr.rotation;
            var scale = tr.lossyScale;
            var baseShape = ShapeAt(start, rotation, scale);
            float skin = Math.Max(0f, m_SkinWidth);
            float stepLength = Math.Max(0.02f, baseShape.Radius * 0.5f);
            int steps = Math.Max(1, (int)Math.Ceiling(length / stepLength));
            if (steps > 10000) steps = 10000;
            var step = motion / steps;

            // Candidates: solid colliders near the path.
            var sweep = baseShape.Bounds;
            var endBounds = ShapeAt(start + motion, rotation, scale).Bounds;
            float margin = skin + ContactTolerance + 0.1f;
            Vector3 amin = sweep.min, amax = sweep.max, bmin = endBounds.min, bmax = endBounds.max;
            var min = new Vector3(Math.Min(amin.x, bmin.x) - margin, Math.Min(amin.y, bmin.y) - margin, Math.Min(amin.z, bmin.z) - margin);
            var max = new Vector3(Math.Max(amax.x, bmax.x) + margin, Math.Max(amax.y, bmax.y) + margin, Math.Max(amax.z, bmax.z) + margin);
            var candidates = new List<(Collider collider, PhysicsShape shape)>();
            foreach (var c in PhysicsWorld.Current)
            {
                if (c.m_IsTrigger || ReferenceEquals(c, this)) continue;
                var shape = c.WorldShape(out var b);
                if (b.max.x < min.x || b.min.x > max.x || b.max.y < min.y || b.min.y > max.y || b.max.z < min.z || b.min.z > max.z) continue;
                var ct = c.transform;
                if (ReferenceEquals(ct, tr) || ct.IsChildOf(tr)) continue;
                if (!PhysicsWorld.MayInteract(this, c)) continue;
                candidates.Add((c, shape));
            }

            var flags = CollisionFlags.None;
            var touched = new List<(Collider collider, Vector3 point, Vector3 normal)>();
            var pos = start;
            for (int s = 0; s < steps; s++)
            {
                pos += step;
                for (int iteration = 0; iteration < 4; iteration++)
                {
                    bool pushed = false;
                    foreach (var (other, otherShape) in candidates)
                    {
                        var me = ShapeAt(pos, rotation, scale);
                        me.Radius += skin + ContactTolerance;
                        if (!PhysicsGeometry.Overlap(me, otherShape, out var dir, out float depth)) continue;
                        float push = depth - ContactTolerance;
                        CollisionFlags kind = dir.y > 0.3f ? CollisionFlags.Below : dir.y < -0.3f ? CollisionFlags.Above : CollisionFlags.Sides;
                        flags |= kind;
                        if (push > 1e-5f)
                        {
                            // Ground-like contacts lift the capsule straight up instead of along
                            // the normal, so it stands on slopes.
                            if (kind == CollisionFlags.Below) pos.y += Math.Min(push / dir.y, push * 4f);
                            else pos += dir * push;
                            pushed = true;
                        }
                        var centre = (me.A + me.B) * 0.5f;
                        var point = PhysicsGeometry.ClosestPoint(otherShape, centre);
                        int index = touched.FindIndex(x => ReferenceEquals(x.collider, other));
                        if (index < 0) touched.Add((other, point, dir));
                        else touched[index] = (other, point, dir);
                    }
                    if (!pushed) break;
                }
            }

            tr.position = pos;
            float dt = Time.deltaTime;
            m_Velocity = dt > 0f ? (pos - start) / dt : Vector3.zero;
            m_CollisionFlags = flags;
            m_IsGrounded = (flags & CollisionFlags.Below) != 0;

            if (touched.Count > 0)
            {
                var moveDirection = motion / length;
                foreach (var (other, point, normal) in touched)
                {
                    var hit = new ControllerColliderHit
                    {
                        controller = this, collider = other, point = point, normal = normal,
                        moveDirection = moveDirection, moveLength = length,
                    };
                    PhysicsWorld.SendMessage(m_GameObject, "OnControllerColliderHit", hit, typeof(ControllerColliderHit));
                }
            }
            return flags;
        }
    }
}
