// Stand-in for the engine side of Object.Instantiate: copies a GameObject with its children and
// components, their serialized fields deep-copied (references to objects inside the copied
// hierarchy point at the copies), then places it and runs Awake/OnEnable. ScriptableObjects are
// copied the same way; other objects field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");

            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldPositionStays, position, rotation);
                case Component c:
                {
                    var clone = CloneGameObject(c.gameObject, parent, worldPositionStays, position, rotation, c, out var mapped);
                    return mapped;
                }
                case ScriptableObject so:
                {
                    var copy = ScriptableObject.CreateUnawakened(so.GetType());
                    var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [so] = copy };
                    CopyFields(so, copy, map);
                    copy.name = so.name + "(Clone)";
                    copy.AwakeAndEnable();
                    return copy;
                }
                default:
                {
                    var copy = (Object)SerializationRules.CreateInstance(original.GetType());
                    for (var t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!f.IsInitOnly) f.SetValue(copy, f.GetValue(original));
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
            => CloneGameObject(original, parent, worldPositionStays, position, rotation, null, out _);

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation,
            Component wanted, out Component wantedClone)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var clone = CreateTree(original, map, pairs);
            clone.name = original.name + "(Clone)";

            // Fields are copied once every object of the copy exists, so references remap.
            foreach (var (src, dst) in pairs)
            {
                if (src is Transform st)
                {
                    var dt = (Transform)dst;
                    dt.m_LocalPosition = st.m_LocalPosition;
                    dt.m_LocalRotation = st.m_LocalRotation;
                    dt.m_LocalScale = st.m_LocalScale;
                }
                if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
                CopyFields(src, dst, map);
            }

            // Placed before it goes live: world position kept or local values reused.
            var tr = clone.m_Transform;
            if (position.HasValue)
            {
                tr.SetParentInternal(parent, false);
                tr.position = position.Value;
                tr.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    tr.m_LocalPosition = original.m_Transform.position;
                    tr.m_LocalRotation = original.m_Transform.rotation;
                    tr.m_LocalScale = original.m_Transform.lossyScale;
                    tr.SetParentInternal(parent, true);
                }
                else
                {
                    tr.SetParentInternal(parent, false);
                }
            }
            else
            {
                tr.m_LocalPosition = original.m_Transform.position;
                tr.m_LocalRotation = original.m_Transform.rotation;
                tr.m_LocalScale = original.m_Transform.lossyScale;
            }

            wantedClone = wanted != null && map.TryGetValue(wanted, out var w) ? (Component)w : null;

            clone.m_Constructing = false;
            if (clone.activeInHierarchy)
                ObjectLifecycle.ActivateHierarchy(clone);
            return clone;
        }

        static GameObject CreateTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, withoutTransform: true);
            dst.m_Constructing = true;
            map[src] = dst;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.isStatic = src.isStatic;
            dst.hideFlags = src.hideFlags;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                var copy = (Component)GameObject.CreateComponentInstance(c.GetType());
                dst.AttachComponent(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                var childCopy = CreateTree(child.m_GameObject, map, pairs);
                childCopy.m_Constructing = false;
                childCopy.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return dst;
        }

        // ---- field copying ------------------------------------------------------------------

        static readonly object Skip = new object();

        public static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            if (src is ISerializationCallbackReceiver before)
            {
                try { before.OnBeforeSerialize(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var f in SerializationRules.GetFields(src.GetType()))
            {
                var value = CloneValue(f.GetValue(src), f.FieldType, map, depth, SerializationRules.IsSerializeReference(f));
                if (value != Skip) f.SetValue(dst, value);
            }
            if (dst is ISerializationCallbackReceiver after)
            {
                try { after.OnAfterDeserialize(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static object CloneValue(object value, Type declared, Dictionary<object, object> map, int depth, bool byReference)
        {
            if (value == null)
            {
                if (byReference || depth > 7) return null;
                // A serialized field never comes out null from Unity's serializer.
                if (declared == typeof(string)) return string.Empty;
                if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
                if (SerializationRules.IsList(declared)) return Activator.CreateInstance(declared);
                // A null field of a plain serializable class stays null in this stub, unlike
                // Unity, whose serializer fills such a field with a new instance unless it is
                // marked [SerializeReference].
                return null;
            }
            var type = value.GetType();
            if (value is Object obj)
                return map.TryGetValue(obj, out var mapped) ? mapped : obj;
            if (type.IsPrimitive || type.IsEnum || value is string)
                return value;
            if (type.IsArray)
            {
                var src = (Array)value;
                var et = type.GetElementType();
                var dst = Array.CreateInstance(et, src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    var v = CloneValue(src.GetValue(i), et, map, depth + 1, false);
                    if (v != Skip) dst.SetValue(v, i);
                }
                return dst;
            }
            if (SerializationRules.IsList(type))
            {
                var src = (IList)value;
                var et = type.GetGenericArguments()[0];
                var dst = (IList)Activator.CreateInstance(type);
                foreach (var item in src)
                {
                    var v = CloneValue(item, et, map, depth + 1, false);
                    dst.Add(v == Skip ? null : v);
                }
                return dst;
            }
            if (type.IsValueType)
            {
                if (SerializationRules.IsEngineType(type) || SerializationRules.GetFields(type).Length == 0)
                    return value;
                var boxed = Activator.CreateInstance(type);
                CopyFields(value, boxed, map, depth + 1);
                return boxed;
            }
            if (!byReference && !SerializationRules.IsSerializableType(type))
                return Skip;
            if (depth > 7) return null;
            // Two fields that hold the same plain serializable object still share one copy here,
            // unlike Unity, where only [SerializeReference] fields keep that sharing and other
            // fields each get their own copy.
            if (map.TryGetValue(value, out var seen)) return seen;
            var copy = SerializationRules.CreateInstance(type);
            map[value] = copy;
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
