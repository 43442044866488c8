// Stand-in for the engine's script message lookup: finds Awake, Start, Update and the other
// message methods a MonoBehaviour or ScriptableObject declares (any visibility, most derived
// first) and calls them, logging what they throw as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class MessageSet
    {
        public MethodInfo Awake, Start, Update, LateUpdate, FixedUpdate, OnEnable, OnDisable, OnDestroy,
            OnApplicationQuit, OnApplicationPause, OnApplicationFocus, OnTransformParentChanged;
    }

    internal static class MessageCache
    {
        static readonly Dictionary<Type, MessageSet> s_Sets = new Dictionary<Type, MessageSet>();
        static readonly Dictionary<(Type, string), MethodInfo> s_ByName = new Dictionary<(Type, string), MethodInfo>();

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static MessageSet Get(Type type)
        {
            if (s_Sets.TryGetValue(type, out var set)) return set;
            set = new MessageSet
            {
                Awake = Find(type, "Awake"),
                Start = Find(type, "Start"),
                Update = Find(type, "Update"),
                LateUpdate = Find(type, "LateUpdate"),
                FixedUpdate = Find(type, "FixedUpdate"),
                OnEnable = Find(type, "OnEnable"),
                OnDisable = Find(type, "OnDisable"),
                OnDestroy = Find(type, "OnDestroy"),
                OnApplicationQuit = Find(type, "OnApplicationQuit"),
                OnApplicationPause = Find(type, "OnApplicationPause", typeof(bool)),
                OnApplicationFocus = Find(type, "OnApplicationFocus", typeof(bool)),
                OnTransformParentChanged = Find(type, "OnTransformParentChanged"),
            };
            s_Sets[type] = set;
            return set;
        }

        // The most derived method of that name taking the given parameters, stopping at the
        // engine's own base classes.
        static MethodInfo Find(Type type, string name, params Type[] args)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject)
                 && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length; i++)
                        if (ps[i].ParameterType != args[i]) ok = false;
                    if (ok) return m;
                }
            }
            return null;
        }

        // A parameterless method by name, for Invoke / InvokeRepeating.
        public static MethodInfo FindByName(Type type, string name)
        {
            if (s_ByName.TryGetValue((type, name), out var m)) return m;
            m = Find(type, name);
            s_ByName[(type, name)] = m;
            return m;
        }

        // Calls a message; returns what it returned (an IEnumerator for a coroutine Start).
        public static object Call(MethodInfo method, object target, params object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }
    }
}
