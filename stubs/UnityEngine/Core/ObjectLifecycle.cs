// Stand-in for the engine's object lifecycle: Awake/OnEnable when an object becomes active,
// OnDisable when it goes inactive, Destroy queued to the end of the frame with OnDisable then
// OnDestroy, and the list of behaviours the player loop updates.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class ObjectLifecycle
    {
        // Every MonoBehaviour not yet destroyed, in creation order.
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> s_TimedDestroys = new List<(Object, float)>();
        static readonly List<Object> s_Pending = new List<Object>();

        public static void RegisterBehaviour(MonoBehaviour mb) => s_Behaviours.Add(mb);

        // ---- activation --------------------------------------------------------------------

        public static void AwakeAndEnable(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                try { c.OnComponentAwake(); }
                catch (Exception e) { Debug.LogException(e, c); }
                if (c is MonoBehaviour)
                    MessageCache.Call(MessageCache.Get(c.GetType()).Awake, c);
            }
            if (!c.m_Destroyed && c.IsComponentEnabled && c.m_GameObject != null && c.m_GameObject.activeInHierarchy)
                CallOnEnable(c);
        }

        public static void CallOnEnable(Component c)
        {
            if (c.m_EnableCalled || c.m_Destroyed) return;
            c.m_EnableCalled = true;
            try { c.OnComponentEnable(); }
            catch (Exception e) { Debug.LogException(e, c); }
            if (c is MonoBehaviour)
                MessageCache.Call(MessageCache.Get(c.GetType()).OnEnable, c);
        }

        public static void CallOnDisable(Component c)
        {
            if (!c.m_EnableCalled) return;
            c.m_EnableCalled = false;
            try { c.OnComponentDisable(); }
            catch (Exception e) { Debug.LogException(e, c); }
            if (c is MonoBehaviour)
                MessageCache.Call(MessageCache.Get(c.GetType()).OnDisable, c);
        }

        // The object (now active in the hierarchy) and its active descendants: Awake then
        // OnEnable for each component in turn, parents before children.
        public static void ActivateHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c.m_GameObject == go) AwakeAndEnable(c);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && child.m_Parent == go.m_Transform)
                    ActivateHierarchy(child.m_GameObject);
            }
        }

        // The object (now inactive in the hierarchy) and its descendants: OnDisable, and the
        // coroutines of their scripts stop.
        public static void DeactivateHierarchy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                CallOnDisable(c);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                DeactivateHierarchy(child.m_GameObject);
        }

        // ---- destroy -----------------------------------------------------------------------

        public static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                s_TimedDestroys.Add((obj, Time.time + delay));
                return;
            }
            obj.m_DestroyQueued = true;
            s_Pending.Add(obj);
        }

        // End of frame: the queued destroys, and the delayed ones whose time has come.
        public static void ProcessDestroys()
        {
            for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
            {
                var (obj, when) = s_TimedDestroys[i];
                if (obj.m_Destroyed) { s_TimedDestroys.RemoveAt(i); continue; }
                if (Time.time >= when)
                {
                    s_TimedDestroys.RemoveAt(i);
                    if (!obj.m_DestroyQueued) { obj.m_DestroyQueued = true; s_Pending.Add(obj); }
                }
            }
            // OnDestroy may queue further destroys; those run in this same pass.
            while (s_Pending.Count > 0)
            {
                var batch = s_Pending.ToArray();
                s_Pending.Clear();
                foreach (var obj in batch)
                    DestroyNow(obj);
            }
        }

        public static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || obj.m_Destroying) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so: DestroyScriptable(so); break;
                default: obj.MarkDestroyed(); break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            go.m_Destroying = true;
            if (go.activeInHierarchy)
                DeactivateHierarchy(go);
            CallOnDestroyTree(go);
            var tr = go.m_Transform;
            if (tr != null && tr.m_Parent != null)
            {
                tr.m_Parent.m_Children.Remove(tr);
                tr.m_Parent = null;
            }
            MarkTreeDestroyed(go);
        }

        static void CallOnDestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                c.m_Destroying = true;
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    Invokes.CancelAll(mb);
                }
                if (c.m_Awoken) CallOnDestroy(c);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                child.m_GameObject.m_Destroying = true;
                CallOnDestroyTree(child.m_GameObject);
            }
        }

        static void CallOnDestroy(Component c)
        {
            try { c.OnComponentDestroy(); }
            catch (Exception e) { Debug.LogException(e, c); }
            if (c is MonoBehaviour)
                MessageCache.Call(MessageCache.Get(c.GetType()).OnDestroy, c);
        }

        static void MarkTreeDestroyed(GameObject go)
        {
            foreach (var child in go.m_Transform.m_Children.ToArray())
                MarkTreeDestroyed(child.m_GameObject);
            foreach (var c in go.m_Components)
            {
                c.MarkDestroyed();
                if (c is MonoBehaviour mb) s_Behaviours.Remove(mb);
            }
            go.MarkDestroyed();
            GameObject.s_All.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            c.m_Destroying = true;
            CallOnDisable(c);
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.CancelAll(mb);
            }
            if (c.m_Awoken) CallOnDestroy(c);
            c.m_GameObject?.DetachComponent(c);
            c.MarkDestroyed();
            if (c is MonoBehaviour b) s_Behaviours.Remove(b);
        }

        static void DestroyScriptable(ScriptableObject so)
        {
            so.m_Destroying = true;
            var set = MessageCache.Get(so.GetType());
            MessageCache.Call(set.OnDisable, so);
            MessageCache.Call(set.OnDestroy, so);
            so.MarkDestroyed();
        }

        // EngineLoop.Reset and the quit sequence: every object goes, with OnDisable/OnDestroy.
        public static void DestroyEverything()
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || (go.m_Transform != null && go.m_Transform.m_Parent != null)) continue;
                DestroyNow(go);
            }
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed) DestroyNow(go);
            foreach (var obj in Object.LiveObjects())
                if (!obj.m_Destroyed) DestroyNow(obj);
            s_Pending.Clear();
            s_TimedDestroys.Clear();
        }

        public static void Clear()
        {
            s_Behaviours.Clear();
            s_Pending.Clear();
            s_TimedDestroys.Clear();
            GameObject.s_All.Clear();
            Object.ResetInstanceRegistry();
        }
    }
}
