// Stands in for UnityEngine.AnimationCurve and UnityEngine.Keyframe: a curve through keys,
// evaluated by cubic Hermite interpolation between neighbouring keys.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        /// <summary>A key at time with value and flat (zero) tangents.</summary>
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public float time { get; set; }
        public float value { get; set; }

        /// <summary>Slope arriving at the key from the left.</summary>
        public float inTangent { get; set; }

        /// <summary>Slope leaving the key to the right.</summary>
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        // Kept sorted by time.
        [JsonProperty("keys")]
        private Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys != null ? (Keyframe[])keys.Clone() : Array.Empty<Keyframe>();
            Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// The curve's value at time. Before the first key and after the last the end values hold;
        /// an infinite tangent makes a step that keeps the left key's value until the next key.
        /// No keys give 0.
        /// </summary>
        public float Evaluate(float time)
        {
            Keyframe[] keys = _keys;
            if (keys == null || keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            int last = keys.Length - 1;
            if (time >= keys[last].time)
                return keys[last].value;

            // The last key whose time is at or before the requested time.
            int lo = 0, hi = last;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (keys[mid].time <= time)
                    lo = mid;
                else
                    hi = mid;
            }

            Keyframe k0 = keys[lo];
            Keyframe k1 = keys[hi];
            float span = k1.time - k0.time;
            if (span <= 0f)
                return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;

            float s = (time - k0.time) / span;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * span * k0.outTangent + h01 * k1.value + h11 * span * k1.inTangent;
        }
    }
}
