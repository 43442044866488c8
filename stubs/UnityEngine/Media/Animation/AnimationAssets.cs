// Stand-in for UnityEngine.RuntimeAnimatorController, AnimatorOverrideController, AnimationClip,
// AnimationEvent and the legacy Animation component: plain animation assets. A controller asset
// lists its layers, its states (name, tag, clip, speed, loop, layer), its default state and its
// transitions (from a state, or from any state when "from" is empty, to another, when their
// conditions hold and, with an exit time, once the state has played that far), which the Animator
// stand-in moves between; an override controller swaps clips by original clip name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationEvent
    {
        string m_FunctionName;
        float m_Time;

        public string functionName
        {
            get => m_FunctionName;
            set => m_FunctionName = value;
        }

        // Seconds into the clip.
        public float time
        {
            get => m_Time;
            set => m_Time = value;
        }
    }

    public class AnimationClip : Object
    {
        float m_Length;
        AnimationEvent[] m_Events = Array.Empty<AnimationEvent>();

        AnimationClip() { }

        // Seconds (set by the asset).
        public float length => m_Length;

        public AnimationEvent[] events
        {
            get => m_Events != null ? (AnimationEvent[])m_Events.Clone() : Array.Empty<AnimationEvent>();
            set => m_Events = value != null ? (AnimationEvent[])value.Clone() : Array.Empty<AnimationEvent>();
        }
    }

    public class RuntimeAnimatorController : Object
    {
        [Serializable]
        internal sealed class State
        {
            public string name;
            public string tag = string.Empty;
            public AnimationClip clip;
            public float speed = 1f;
            public bool loop;
            public int layer;
        }

        // "If": the bool is true or the trigger set; "IfNot": neither.
        [Serializable]
        internal sealed class Condition
        {
            public string parameter;
            public string mode = "If";
        }

        [Serializable]
        internal sealed class Transition
        {
            public string from = string.Empty;
            public string to;
            public int layer;
            public bool hasExitTime;
            public float exitTime = 1f;
            public Condition[] conditions = Array.Empty<Condition>();
        }

        string[] m_Layers = { "Base Layer" };
        State[] m_States = Array.Empty<State>();
        Transition[] m_Transitions = Array.Empty<Transition>();
        // Names of the states each layer starts in (the first state of the layer when missing).
        string[] m_DefaultStates = Array.Empty<string>();
        AnimationClip[] m_AnimationClips = Array.Empty<AnimationClip>();

        protected RuntimeAnimatorController() { }

        // The clips the controller plays (overridden ones replaced).
        public AnimationClip[] animationClips
        {
            get
            {
                var list = new List<AnimationClip>();
                foreach (var c in OriginalClips()) list.Add(ClipFor(c));
                return list.ToArray();
            }
        }

        internal virtual string[] LayerNames => m_Layers ?? Array.Empty<string>();

        internal virtual State[] States => m_States ?? Array.Empty<State>();

        internal virtual Transition[] Transitions => m_Transitions ?? Array.Empty<Transition>();

        internal virtual State DefaultState(int layer)
        {
            var names = m_DefaultStates ?? Array.Empty<string>();
            string wanted = layer < names.Length ? names[layer] : null;
            State first = null;
            foreach (var s in States)
            {
                if (s == null || s.layer != layer) continue;
                first ??= s;
                if (wanted != null && s.name == wanted) return s;
            }
            return first;
        }

        // The clip played in place of an original one.
        internal virtual AnimationClip ClipFor(AnimationClip original) => original;

        // The controller's own clips: those listed and those its states use, once each.
        internal virtual List<AnimationClip> OriginalClips()
        {
            var list = new List<AnimationClip>();
            foreach (var c in m_AnimationClips ?? Array.Empty<AnimationClip>())
                if (c != null && !list.Contains(c)) list.Add(c);
            foreach (var s in States)
                if (s?.clip != null && !list.Contains(s.clip)) list.Add(s.clip);
            return list;
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        RuntimeAnimatorController m_Controller;
        // Overrides by the original clip's name.
        [NonSerialized] Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>(StringComparer.Ordinal);

        AnimatorOverrideController() { }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            m_Controller = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                Overrides.Clear();
            }
        }

        // The override clip for the original clip of that name, or the original when none is set.
        // Setting null removes the override; names the controller does not use are ignored.
        public AnimationClip this[string name]
        {
            get
            {
                var original = Original(name);
                if (original is null) return null;
                return Overrides.TryGetValue(name, out var clip) && clip != null ? clip : original;
            }
            set
            {
                if (Original(name) is null) return;
                if (value is null) Overrides.Remove(name);
                else Overrides[name] = value;
            }
        }

        Dictionary<string, AnimationClip> Overrides => m_Overrides ??= new Dictionary<string, AnimationClip>(StringComparer.Ordinal);

        AnimationClip Original(string name)
        {
            if (name == null || m_Controller == null) return null;
            foreach (var c in m_Controller.OriginalClips())
                if (c != null && c.name == name) return c;
            return null;
        }

        internal override string[] LayerNames => m_Controller?.LayerNames ?? base.LayerNames;

        internal override State[] States => m_Controller?.States ?? Array.Empty<State>();

        internal override Transition[] Transitions => m_Controller?.Transitions ?? Array.Empty<Transition>();

        internal override State DefaultState(int layer) => m_Controller?.DefaultState(layer);

        internal override List<AnimationClip> OriginalClips() => m_Controller?.OriginalClips() ?? new List<AnimationClip>();

        internal override AnimationClip ClipFor(AnimationClip original)
        {
            if (original is null) return null;
            var inner = m_Controller != null ? m_Controller.ClipFor(original) : original;
            return Overrides.TryGetValue(original.name, out var clip) && clip != null ? clip : inner;
        }
    }

    // The legacy animation component: only switched on and off here.
    public class Animation : Behaviour
    {
    }
}
