// Stand-in for the physics scene (no Unity counterpart by this name): the enabled colliders, the
// ignored layer pairs and collider pairs, and the trigger pass. After each FixedUpdate step it
// finds the pairs that overlap where at least one collider is a trigger and at least one side has
// a Rigidbody (on it or a parent) or is a CharacterController, and calls OnTriggerEnter /
// OnTriggerStay / OnTriggerExit(Collider) on the scripts of both objects (and of the Rigidbody's
// object when that is another one), disabled scripts included, as Unity does. A pair whose
// collider is disabled, deactivated or destroyed is dropped without OnTriggerExit, also as in
// Unity. Colliders on the same object, or on the same Rigidbody, do not pair.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        internal static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly int[] s_IgnoredLayers = new int[32];
        static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();
        static readonly Dictionary<(int, int), (Collider a, Collider b)> s_Contacts = new Dictionary<(int, int), (Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        static PhysicsWorld()
        {
            EngineLoop.AfterFixedUpdate += Step;
            EngineLoop.Resetting += Reset;
        }

        public static void Add(Collider c)
        {
            if (!s_Colliders.Contains(c)) s_Colliders.Add(c);
        }

        public static void Remove(Collider c) => s_Colliders.Remove(c);

        // ---- ignore rules --------------------------------------------------------------------

        public static void IgnoreLayers(int a, int b, bool ignore)
        {
            if (a < 0 || a > 31 || b < 0 || b > 31) throw new ArgumentOutOfRangeException("layer", "A layer is 0..31.");
            if (ignore) { s_IgnoredLayers[a] |= 1 << b; s_IgnoredLayers[b] |= 1 << a; }
            else { s_IgnoredLayers[a] &= ~(1 << b); s_IgnoredLayers[b] &= ~(1 << a); }
        }

        public static bool LayersIgnored(int a, int b)
            => a >= 0 && a < 32 && b >= 0 && b < 32 && (s_IgnoredLayers[a] & (1 << b)) != 0;

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnorePair(Collider a, Collider b, bool ignore)
        {
            if (a == null || b == null) return;
            if (ignore) s_IgnoredPairs.Add(Key(a, b));
            else s_IgnoredPairs.Remove(Key(a, b));
        }

        public static bool PairIgnored(Collider a, Collider b) => s_IgnoredPairs.Count > 0 && s_IgnoredPairs.Contains(Key(a, b));

        // Whether two colliders may touch at all (layers, ignored pairs).
        public static bool MayInteract(Collider a, Collider b)
            => !LayersIgnored(a.gameObject.layer, b.gameObject.layer) && !PairIgnored(a, b);

        // The enabled colliders on active objects (the list holds exactly those: colliders join
        // it in OnEnable and leave it in OnDisable). Read it without enabling, disabling or
        // destroying colliders meanwhile; Live() is a copy for callers that may.
        public static List<Collider> Current => s_Colliders;

        public static Collider[] Live() => s_Colliders.ToArray();

        // ---- trigger pass --------------------------------------------------------------------

        struct Entry
        {
            public Collider Collider;
            public PhysicsShape Shape;
            public Bounds Bounds;
            public Rigidbody Body;
            public bool HasBody;
        }

        static void Step()
        {
            var live = Live();
            var entries = new Entry[live.Length];
            for (int i = 0; i < live.Length; i++)
            {
                var c = live[i];
                var shape = c.WorldShape(out var box);
                var rb = c.attachedRigidbody;
                entries[i] = new Entry { Collider = c, Shape = shape, Bounds = box, Body = rb, HasBody = rb != null || c is CharacterController };
            }
            // Sweep along x: only boxes whose x ranges meet are tested.
            Array.Sort(entries, (x, y) => x.Bounds.min.x.CompareTo(y.Bounds.min.x));

            var events = new List<(string message, Collider a, Collider b)>();
            var touching = new HashSet<(int, int)>();
            for (int i = 0; i < entries.Length; i++)
            {
                ref var ei = ref entries[i];
                float maxX = ei.Bounds.max.x;
                for (int j = i + 1; j < entries.Length; j++)
                {
                    ref var ej = ref entries[j];
                    if (ej.Bounds.min.x > maxX) break;
                    if (!ei.Collider.m_IsTrigger && !ej.Collider.m_IsTrigger) continue;
                    if (!ei.HasBody && !ej.HasBody) continue;
                    if (ei.Collider.m_GameObject == ej.Collider.m_GameObject) continue;
                    if (ei.Body != null && ReferenceEquals(ei.Body, ej.Body)) continue;
                    if (!BoundsTouch(ei.Bounds, ej.Bounds)) continue;
                    if (!MayInteract(ei.Collider, ej.Collider)) continue;
                    if (!PhysicsGeometry.Overlap(ei.Shape, ej.Shape, out _, out _)) continue;
                    // Both orders of a pair report in the order the colliders were enabled.
                    var (a, b) = ei.Collider.GetInstanceID() < ej.Collider.GetInstanceID() ? (ei.Collider, ej.Collider) : (ej.Collider, ei.Collider);
                    var key = Key(a, b);
                    touching.Add(key);
                    bool known = s_Contacts.ContainsKey(key);
                    s_Contacts[key] = (a, b);
                    events.Add((known ? "OnTriggerStay" : "OnTriggerEnter", a, b));
                }
            }

            if (s_Contacts.Count > touching.Count)
            {
                foreach (var pair in new List<KeyValuePair<(int, int), (Collider a, Collider b)>>(s_Contacts))
                {
                    if (touching.Contains(pair.Key)) continue;
                    s_Contacts.Remove(pair.Key);
                    var (a, b) = pair.Value;
                    if (a.IsLive && b.IsLive)
                        events.Add(("OnTriggerExit", a, b));
                }
            }

            foreach (var (message, a, b) in events)
            {
                SendPair(message, a, b);
                SendPair(message, b, a);
            }
        }

        static bool BoundsTouch(in Bounds a, in Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        // The message to the scripts of `self`'s object, and of its Rigidbody's object if other.
        static void SendPair(string message, Collider self, Collider other)
        {
            if (self.m_Destroyed) return;
            var go = self.m_GameObject;
            SendMessage(go, message, other, typeof(Collider));
            var rb = self.attachedRigidbody;
            if (rb != null && rb.m_GameObject != go)
                SendMessage(rb.m_GameObject, message, other, typeof(Collider));
        }

        // Calls `message(arg)` (a method taking one parameter of type `parameterType`) on every
        // script of the object, enabled or not.
        internal static void SendMessage(GameObject go, string message, object arg, Type parameterType)
        {
            if (go == null || go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                var m = FindMessage(mb.GetType(), message, parameterType);
                if (m != null) MessageCache.Call(m, mb, arg);
            }
        }

        static MethodInfo FindMessage(Type type, string name, Type parameterType)
        {
            var key = (type, name);
            if (s_Messages.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType == parameterType) { found = m; break; }
                }
            }
            s_Messages[key] = found;
            return found;
        }

        static void Reset()
        {
            s_Colliders.Clear();
            s_Contacts.Clear();
            s_IgnoredPairs.Clear();
            Array.Clear(s_IgnoredLayers, 0, s_IgnoredLayers.Length);
        }
    }
}
