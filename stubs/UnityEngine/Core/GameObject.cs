// Stand-in for UnityEngine's GameObject: a named node holding a Transform and components, with
// active state, tag and layer. AddComponent runs Awake/OnEnable when the object is active;
// SetActive runs OnEnable/OnDisable through the hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        // Every scene GameObject (not destroyed), in creation order.
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        // True on the root of a prefab built by Resources: nothing under it is ever active, as
        // with a prefab asset in Unity.
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        // True on the root of a copy Instantiate is still filling in: not live yet.
        internal bool m_Constructing;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            base.SetObjectName(name);
            s_All.Add(this);
            AttachComponent(new Transform());
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components == null) return;
            foreach (var t in components)
                AddComponent(t);
        }

        // Used by the cloner and Resources: a bare object with no Transform yet.
        internal GameObject(string name, bool withoutTransform)
        {
            base.SetObjectName(name);
            s_All.Add(this);
        }

        public Transform transform => m_Transform;

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        // Marked static (never moves); nothing here batches, it is only read back.
        public bool isStatic { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any non-empty string becomes the tag here, while Unity throws for a tag not defined
            // in the project's tag list.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform != null ? m_Transform.m_Parent : null;
                if (p == null) return !m_IsAsset && !m_Constructing;
                return p.gameObject.activeInHierarchy;
            }
        }

        internal bool IsAssetObject
        {
            get
            {
                var root = m_Transform != null ? m_Transform.root.gameObject : this;
                return root.m_IsAsset;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) ObjectLifecycle.ActivateHierarchy(this);
            else ObjectLifecycle.DeactivateHierarchy(this);
        }

        // ---- components --------------------------------------------------------------------

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (!typeof(Component).IsAssignableFrom(componentType))
                throw new ArgumentException($"{componentType} is not a Component type.");
            if (componentType.IsAbstract)
            {
                Debug.LogError($"Cannot add component of abstract type {componentType.FullName}.");
                return null;
            }
            if (m_Destroyed) return null;

            if (typeof(Transform).IsAssignableFrom(componentType))
                return ReplaceTransform(componentType);

            // Types whose requirements are being added right now: a requirement cycle (A needs B,
            // B needs A) adds each once instead of recursing forever.
            s_AddingRequired ??= new HashSet<Type>();
            if (s_AddingRequired.Add(componentType))
            {
                try
                {
                    foreach (var required in RequiredComponents(componentType))
                    {
                        if (GetComponent(required) == null && !required.IsAbstract && !s_AddingRequired.Contains(required))
                            AddComponent(required);
                    }
                }
                finally
                {
                    s_AddingRequired.Remove(componentType);
                }
            }

            // No check for [DisallowMultipleComponent] is made here, so a second component of such
            // a type is added, while Unity refuses it.
            var component = (Component)CreateComponentInstance(componentType);
            AttachComponent(component);
            if (activeInHierarchy)
                ObjectLifecycle.AwakeAndEnable(component);
            return component;
        }

        [ThreadStatic] static HashSet<Type> s_AddingRequired;

        internal static object CreateComponentInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, nonPublic: true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // The types named by [RequireComponent] on the type and its bases, read without depending
        // on the attribute's member names.
        static IEnumerable<Type> RequiredComponents(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var data in t.GetCustomAttributesData())
                {
                    if (data.AttributeType.Name != "RequireComponent") continue;
                    foreach (var arg in data.ConstructorArguments)
                        if (arg.Value is Type rt && typeof(Component).IsAssignableFrom(rt))
                            yield return rt;
                }
            }
        }

        internal void AttachComponent(Component component)
        {
            component.m_GameObject = this;
            if (component is Transform tr)
            {
                m_Transform = tr;
                m_Components.Insert(0, tr);
            }
            else
            {
                m_Components.Add(component);
            }
            if (component is MonoBehaviour mb)
                ObjectLifecycle.RegisterBehaviour(mb);
        }

        internal void DetachComponent(Component component)
        {
            m_Components.Remove(component);
        }

        // AddComponent<RectTransform>() on an object with a plain Transform swaps the Transform for
        // the subclass, keeping parent, children and local position/rotation/scale.
        Component ReplaceTransform(Type transformType)
        {
            var old = m_Transform;
            if (old != null && transformType.IsInstanceOfType(old))
                return old;
            var tr = (Transform)CreateComponentInstance(transformType);
            if (old != null)
            {
                tr.m_LocalPosition = old.m_LocalPosition;
                tr.m_LocalRotation = old.m_LocalRotation;
                tr.m_LocalScale = old.m_LocalScale;
                tr.m_Parent = old.m_Parent;
                if (old.m_Parent != null)
                {
                    int i = old.m_Parent.m_Children.IndexOf(old);
                    old.m_Parent.m_Children[i] = tr;
                }
                foreach (var child in old.m_Children)
                {
                    child.m_Parent = tr;
                    tr.m_Children.Add(child);
                }
                old.m_Children.Clear();
                old.m_Parent = null;
                m_Components.Remove(old);
                old.MarkDestroyed();
            }
            AttachComponent(tr);
            return tr;
        }

        public T GetComponent<T>()
        {
            // A T that is neither a Component nor an interface just gives default here, while
            // Unity throws an ArgumentException for such a type.
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                var own = GetComponent<T>();
                if (own != null) return own;
            }
            foreach (var child in m_Transform.m_Children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(results, includeInactive);
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (var c in m_Components)
                    if (c is T t && !c.m_Destroyed) list.Add(t);
            }
            foreach (var child in m_Transform.m_Children)
                child.gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                var go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                var c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // ---- finding -----------------------------------------------------------------------

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in s_All)
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        // A cube, sphere, capsule, cylinder, plane or quad: the mesh filter, renderer and collider
        // stand-ins are added when they exist (looked up by name, since other folders own them).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            string collider;
            switch (type)
            {
                case PrimitiveType.Sphere: collider = "UnityEngine.SphereCollider"; break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: collider = "UnityEngine.CapsuleCollider"; break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad: collider = "UnityEngine.MeshCollider"; break;
                default: collider = "UnityEngine.BoxCollider"; break;
            }
            foreach (var typeName in new[] { "UnityEngine.MeshFilter", "UnityEngine.MeshRenderer", collider })
            {
                var t = typeof(GameObject).Assembly.GetType(typeName);
                if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    go.AddComponent(t);
            }
            return go;
        }

    }
}
