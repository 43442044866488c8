// Stand-in for UnityEngine.Animator, AnimatorStateInfo and AnimatorCullingMode. Nothing is posed,
// but the state machine moves, since code waits on it: Play / CrossFade / CrossFadeInFixedTime
// switch the current state at once (no blending), and each frame (after Update, before
// LateUpdate) the state's normalizedTime advances by the scaled frame time over the state's clip
// length (1 s when the controller names no clip), the clip's events crossed call their functions
// on the object's scripts, and then the first of the controller's transitions that applies is
// taken at once (those from any state first, never to the state it is in): its conditions hold on
// the parameters and, with an exit time, the state has played that far; the triggers it tests are
// used up. Parameters (floats, ints, bools, triggers) are kept by name hash.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public struct AnimatorStateInfo
    {
        internal int m_ShortNameHash;
        internal int m_FullPathHash;
        internal int m_TagHash;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public int shortNameHash => m_ShortNameHash;
        public int fullPathHash => m_FullPathHash;
        public int tagHash => m_TagHash;
        // Whole part: completed loops; fraction: progress through the current one.
        public float normalizedTime => m_NormalizedTime;
        // Seconds one pass of the state takes.
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;

        // The state's short name or its "Layer.State" path.
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_ShortNameHash || hash == m_FullPathHash;
        }

        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_TagHash;
    }

    public class Animator : Behaviour, IMediaTicker
    {
        const string BaseLayerName = "Base Layer";
        const float NominalLength = 1f;

        RuntimeAnimatorController m_Controller;
        float m_Speed = 1f;
        bool m_ApplyRootMotion;
        AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;
        bool m_KeepAnimatorStateOnDisable;

        [NonSerialized] Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] HashSet<int> m_Triggers = new HashSet<int>();
        [NonSerialized] Layer[] m_Layers;

        sealed class Layer
        {
            public string name;
            public float weight;
            public int stateHash;
            public RuntimeAnimatorController.State state;
            public float normalizedTime;
        }

        // ---- hashing -----------------------------------------------------------------------

        static readonly uint[] s_Crc = BuildCrcTable();

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        // A stable id for a state or parameter name (CRC-32 of its UTF-8 bytes).
        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
                crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }

        // ---- settings ----------------------------------------------------------------------

        // Setting a controller starts its state machine afresh (default state, default parameters).
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                if (ReferenceEquals(m_Controller, value)) return;
                m_Controller = value;
                ResetStateMachine();
                ResetParameters();
            }
        }

        public float speed
        {
            get => m_Speed;
            set => m_Speed = value;
        }

        public bool applyRootMotion
        {
            get => m_ApplyRootMotion;
            set => m_ApplyRootMotion = value;
        }

        /// <summary>
        /// Kept but never read: the state machine advances and fires clip events whatever the mode,
        /// whereas Unity stops a CullCompletely animator that no camera sees.
        /// </summary>
        public AnimatorCullingMode cullingMode
        {
            get => m_CullingMode;
            set => m_CullingMode = value;
        }

        public bool keepAnimatorStateOnDisable
        {
            get => m_KeepAnimatorStateOnDisable;
            set => m_KeepAnimatorStateOnDisable = value;
        }

        public int layerCount => Layers.Length;

        public float GetLayerWeight(int layerIndex) => LayerAt(layerIndex).weight;

        public void SetLayerWeight(int layerIndex, float weight) => LayerAt(layerIndex).weight = Mathf.Clamp01(weight);

        // ---- parameters --------------------------------------------------------------------

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        /// <summary>
        /// Any id is stored and read back here, even one the controller has no parameter for,
        /// whereas Unity warns that the parameter does not exist and keeps nothing.
        /// </summary>
        public void SetFloat(int id, float value) => Floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Floats.TryGetValue(id, out var v) ? v : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Ints.TryGetValue(id, out var v) ? v : 0;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Bools.TryGetValue(id, out var v) && v;

        // A trigger stays set until a transition uses it or ResetTrigger.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => Triggers.Remove(id);

        Dictionary<int, float> Floats => m_Floats ??= new Dictionary<int, float>();
        Dictionary<int, int> Ints => m_Ints ??= new Dictionary<int, int>();
        Dictionary<int, bool> Bools => m_Bools ??= new Dictionary<int, bool>();
        HashSet<int> Triggers => m_Triggers ??= new HashSet<int>();

        // ---- states ------------------------------------------------------------------------

        // Whether the controller has a state of that short name or full path on the layer.
        public bool HasState(int layerIndex, int stateID)
        {
            if (m_Controller == null || layerIndex < 0 || layerIndex >= layerCount) return false;
            string layerName = Layers[layerIndex].name;
            foreach (var s in m_Controller.States)
            {
                if (s == null || s.layer != layerIndex) continue;
                if (StringToHash(s.name) == stateID || StringToHash(layerName + "." + s.name) == stateID) return true;
            }
            return false;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Play(StringToHash(stateName), layer, normalizedTime);

        // Goes to the state now; a normalizedTime of -Infinity keeps the time when already there.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // A layer of -1 always means layer 0 here, whereas Unity plays the first state of that
            // name found on any layer.
            var l = LayerAt(layer < 0 ? 0 : layer);
            bool same = l.stateHash == stateNameHash;
            // A hash that names no state on the layer still becomes the layer's stateHash, with no
            // state behind it. The layer then runs at the 1-second nominal length and can leave
            // only by a transition from any state. Unity instead warns that the state could not be
            // found and stays where it was.
            EnterState(l, stateNameHash);
            if (!float.IsNegativeInfinity(normalizedTime)) l.normalizedTime = normalizedTime;
            else if (!same) l.normalizedTime = 0f;
        }

        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            var l = LayerAt(layer < 0 ? 0 : layer);
            bool same = l.stateHash == stateNameHash;
            EnterState(l, stateNameHash);
            if (!float.IsNegativeInfinity(fixedTime)) l.normalizedTime = fixedTime / StateLength(l.state);
            else if (!same) l.normalizedTime = 0f;
        }

        // No blending: the state is entered at once, at the offset given.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
            => CrossFade(StringToHash(stateName), normalizedTransitionDuration, layer, normalizedTimeOffset);

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            var l = LayerAt(layer < 0 ? 0 : layer);
            EnterState(l, stateHashName);
            l.normalizedTime = float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
            => CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset);

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            var l = LayerAt(layer < 0 ? 0 : layer);
            EnterState(l, stateHashName);
            l.normalizedTime = fixedTimeOffset / StateLength(l.state);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = LayerAt(layerIndex);
            var s = l.state;
            return new AnimatorStateInfo
            {
                m_ShortNameHash = l.stateHash,
                m_FullPathHash = s != null ? StringToHash(l.name + "." + s.name) : l.stateHash,
                m_TagHash = StringToHash(s?.tag),
                m_NormalizedTime = l.normalizedTime,
                m_Length = StateLength(s),
                m_Speed = s?.speed ?? 1f,
                m_Loop = s?.loop ?? false,
            };
        }

        // Transitions are taken at once, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            LayerAt(layerIndex);
            return default;
        }

        /// <summary>
        /// Always false here, unlike Unity, where it is true while a crossfade or a transition with
        /// a duration is under way.
        /// </summary>
        public bool IsInTransition(int layerIndex)
        {
            LayerAt(layerIndex);
            return false;
        }

        // Back to the default states and parameter values.
        public void Rebind()
        {
            ResetStateMachine();
            ResetParameters();
        }

        // Advances the states by deltaTime seconds (times speed) and takes a transition that
        // applies, as the loop does each frame (0 applies parameter changes only).
        public void Update(float deltaTime) => Advance(deltaTime);

        // ---- engine side -------------------------------------------------------------------

        internal override void OnComponentEnable() => MediaClock.Add(this);

        internal override void OnComponentDisable()
        {
            if (m_KeepAnimatorStateOnDisable) return;
            ResetStateMachine();
            ResetParameters();
        }

        bool IMediaTicker.Tick()
        {
            if (m_Destroyed || !isActiveAndEnabled) return false;
            Advance(Time.deltaTime);
            return true;
        }

        void Advance(float deltaTime)
        {
            var layers = Layers;
            for (int i = 0; i < layers.Length; i++)
            {
                var l = layers[i];
                if (deltaTime != 0f)
                {
                    float before = l.normalizedTime;
                    float stateSpeed = l.state?.speed ?? 1f;
                    l.normalizedTime += deltaTime * m_Speed * stateSpeed / StateLength(l.state);
                    if (l.normalizedTime < 0f && !(l.state?.loop ?? false)) l.normalizedTime = 0f;
                    FireEvents(l, before);
                }
                TakeTransition(l, i);
            }
        }

        // The clip's events whose time the state passed since `before` call their function on
        // the object's scripts.
        void FireEvents(Layer l, float before)
        {
            var clip = l.state != null && m_Controller != null ? m_Controller.ClipFor(l.state.clip) : null;
            if (clip == null || clip.length <= 0f) return;
            foreach (var e in clip.events)
            {
                if (string.IsNullOrEmpty(e.functionName)) continue;
                float at = e.time / clip.length;
                if (l.state.loop)
                {
                    at += (float)Math.Floor(before);
                    if (at <= before) at += 1f;
                }
                if (at <= before || at > l.normalizedTime) continue;
                foreach (var c in gameObject.GetComponents<MonoBehaviour>())
                    if (c != null) MessageCache.Call(MessageCache.FindByName(c.GetType(), e.functionName), c);
            }
        }

        void TakeTransition(Layer l, int layerIndex)
        {
            if (m_Controller == null) return;
            string current = l.state?.name;
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var t in m_Controller.Transitions)
                {
                    if (t == null || t.layer != layerIndex || string.IsNullOrEmpty(t.to)) continue;
                    bool fromAny = string.IsNullOrEmpty(t.from);
                    if (pass == 0 ? !fromAny || t.to == current : fromAny || t.from != current) continue;
                    if (t.hasExitTime && l.normalizedTime < t.exitTime) continue;
                    if (!ConditionsHold(t)) continue;
                    foreach (var c in t.conditions ?? Array.Empty<RuntimeAnimatorController.Condition>())
                        Triggers.Remove(StringToHash(c.parameter));
                    EnterState(l, StringToHash(t.to), layerIndex);
                    l.normalizedTime = 0f;
                    return;
                }
            }
        }

        bool ConditionsHold(RuntimeAnimatorController.Transition t)
        {
            foreach (var c in t.conditions ?? Array.Empty<RuntimeAnimatorController.Condition>())
            {
                int id = StringToHash(c.parameter);
                bool set = GetBool(id) || Triggers.Contains(id);
                // Only presence is tested: every mode but "IfNot" needs a bool or trigger of that
                // name to be set. So a float or int condition such as Greater, Less or Equals
                // holds only while a bool or trigger of the same name is set. Unity compares the
                // parameter's value with the condition's threshold.
                if (set != (c.mode != "IfNot")) return false;
            }
            return true;
        }

        Layer[] Layers
        {
            get
            {
                if (m_Layers == null) ResetStateMachine();
                return m_Layers;
            }
        }

        Layer LayerAt(int index)
        {
            var layers = Layers;
            if (index < 0 || index >= layers.Length)
                throw new IndexOutOfRangeException("Invalid layer index '" + index + "'.");
            return layers[index];
        }

        void ResetStateMachine()
        {
            var names = m_Controller?.LayerNames;
            int count = names != null && names.Length > 0 ? names.Length : 1;
            m_Layers = new Layer[count];
            for (int i = 0; i < count; i++)
            {
                var l = new Layer
                {
                    name = names != null && i < names.Length && !string.IsNullOrEmpty(names[i]) ? names[i] : (i == 0 ? BaseLayerName : "Layer " + i),
                    weight = i == 0 ? 1f : 0f,
                };
                var start = m_Controller?.DefaultState(i);
                if (start != null) EnterState(l, StringToHash(start.name), i);
                m_Layers[i] = l;
            }
        }

        /// <summary>
        /// Every parameter then reads 0, 0f or false, since no values are taken from the
        /// controller; Unity starts each parameter at the default value its controller gives it.
        /// </summary>
        void ResetParameters()
        {
            Floats.Clear();
            Ints.Clear();
            Bools.Clear();
            Triggers.Clear();
        }

        void EnterState(Layer l, int hash) => EnterState(l, hash, Array.IndexOf(Layers, l));

        void EnterState(Layer l, int hash, int layerIndex)
        {
            l.stateHash = hash;
            l.state = null;
            if (m_Controller == null) return;
            foreach (var s in m_Controller.States)
            {
                if (s == null || s.layer != layerIndex) continue;
                if (StringToHash(s.name) == hash || StringToHash(l.name + "." + s.name) == hash)
                {
                    l.state = s;
                    l.stateHash = StringToHash(s.name);
                    return;
                }
            }
        }

        float StateLength(RuntimeAnimatorController.State s)
        {
            if (s == null || m_Controller == null) return NominalLength;
            var clip = m_Controller.ClipFor(s.clip);
            float length = clip != null ? clip.length : 0f;
            return length > 0f ? length : NominalLength;
        }
    }
}
