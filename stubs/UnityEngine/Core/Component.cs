// Stand-in for UnityEngine's Component and Behaviour: a part attached to a GameObject, reaching
// its object, transform, tag and sibling components; Behaviour adds `enabled`, which runs
// OnEnable/OnDisable while the object is active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        // Awake has run (the object has been active once).
        internal bool m_Awoken;
        // OnEnable has run without a matching OnDisable.
        internal bool m_EnableCalled;

        // Hooks for other engine stand-ins in this assembly (colliders, canvases ...): run by the
        // lifecycle for every component, just before the MonoBehaviour message of the same name.
        // A component that is not a Behaviour counts as enabled whenever its object is active.
        internal virtual void OnComponentAwake() { }
        internal virtual void OnComponentEnable() { }
        internal virtual void OnComponentDisable() { }
        internal virtual void OnComponentDestroy() { }
        internal virtual bool IsComponentEnabled => true;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        internal override string GetObjectName() => m_GameObject != null ? m_GameObject.name : base.GetObjectName();

        internal override void SetObjectName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.SetObjectName(value);
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;

        internal override bool IsComponentEnabled => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_Awoken) return;
                if (value && m_GameObject.activeInHierarchy) ObjectLifecycle.CallOnEnable(this);
                else if (!value) ObjectLifecycle.CallOnDisable(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
