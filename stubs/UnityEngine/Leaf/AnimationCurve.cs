// Stand-in for the Unity engine (UnityEngine): AnimationCurve (Hermite curve through keyframes).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Evaluates a Hermite curve through its keys, and ignores key weights.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public WrapMode postWrapMode;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            Keyframe first = keys[0];
            Keyframe last = keys[keys.Length - 1];
            // Times before the first key always give its value, because this stub has no
            // preWrapMode, unlike Unity, which wraps by it.
            if (time <= first.time)
            {
                return first.value;
            }
            if (time > last.time)
            {
                float length = last.time - first.time;
                if (length <= 0f)
                {
                    return last.value;
                }
                if (postWrapMode == WrapMode.Loop)
                {
                    time = first.time + (time - first.time) % length;
                }
                else if (postWrapMode == WrapMode.PingPong)
                {
                    float t = (time - first.time) % (2f * length);
                    time = first.time + (t > length ? 2f * length - t : t);
                }
                else
                {
                    return last.value;
                }
            }
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1];
                Keyframe b = keys[i];
                if (time <= b.time)
                {
                    float dt = b.time - a.time;
                    if (dt <= 0f)
                    {
                        return b.value;
                    }
                    if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
                    {
                        return a.value;
                    }
                    float s = (time - a.time) / dt;
                    float s2 = s * s;
                    float s3 = s2 * s;
                    return (2f * s3 - 3f * s2 + 1f) * a.value
                        + (s3 - 2f * s2 + s) * dt * a.outTangent
                        + (-2f * s3 + 3f * s2) * b.value
                        + (s3 - s2) * dt * b.inTangent;
                }
            }
            return last.value;
        }
    }
}
