// Stand-in for UnityEngine.Object: the base of every engine object. Keeps an instance id and a
// name, answers Unity's "== null" for destroyed objects, and holds Instantiate / Destroy /
// DestroyImmediate / DontDestroyOnLoad, which the engine loop and the cloner carry out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextInstanceId;

        // Every live (not destroyed) object by instance id; used by JsonUtility's {"instanceID":n}
        // references, EngineLoop.Reset and the Find helpers.
        static readonly Dictionary<int, Object> s_Live = new Dictionary<int, Object>();

        readonly int m_InstanceID;
        string m_Name;

        // Set once the object has been destroyed; Unity's == null then answers true.
        internal bool m_Destroyed;
        // Set while a Destroy is queued for the end of the frame.
        internal bool m_DestroyQueued;
        // Set while OnDisable/OnDestroy are being run, so a second Destroy does nothing.
        internal bool m_Destroying;

        public Object()
        {
            lock (s_Live)
            {
                m_InstanceID = ++s_NextInstanceId;
                s_Live[m_InstanceID] = this;
            }
        }

        public string name
        {
            get => GetObjectName();
            set => SetObjectName(value);
        }

        internal virtual string GetObjectName() => m_Name ?? string.Empty;
        internal virtual void SetObjectName(string value) => m_Name = value;

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        internal bool IsAlive => !m_Destroyed;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return CompareObjects(this, other as Object);
        }

        static bool CompareObjects(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull && bNull) return true;
            if (bNull) return a.m_Destroyed;
            if (aNull) return b.m_Destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => CompareObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareObjects(x, y);

        public static implicit operator bool(Object exists) => !CompareObjects(exists, null);

        // ---- Instantiate -------------------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object
            => (T)ObjectCloner.Instantiate(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)ObjectCloner.Instantiate(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)ObjectCloner.Instantiate(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)ObjectCloner.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)ObjectCloner.Instantiate(original, parent, true, position, rotation);

        // ---- Destroy -----------------------------------------------------------------------

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj == null || obj.m_DestroyQueued) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                return;
            }
            ObjectLifecycle.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                return;
            }
            ObjectLifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target == null) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // Called by the lifecycle when the object is gone for good.
        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            m_DestroyQueued = false;
            lock (s_Live) s_Live.Remove(m_InstanceID);
        }

        internal static Object FindByInstanceId(int id)
        {
            lock (s_Live) return s_Live.TryGetValue(id, out var o) ? o : null;
        }

        internal static List<Object> LiveObjects()
        {
            lock (s_Live) return new List<Object>(s_Live.Values);
        }

        internal static void ResetInstanceRegistry()
        {
            lock (s_Live) s_Live.Clear();
        }
    }
}
