// Stand-in for the Unity engine: animation curves and gradients, interpolated linearly between keys.
using System;

namespace UnityEngine
{
    /// <summary>
    /// This stub's Keyframe holds only time and value, while Unity's also carries tangents and
    /// weights that shape the curve between keys.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// In this stub keys is a plain field, so changing an element changes the curve, while
        /// Unity's keys property returns a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            Keyframe[] sorted = (Keyframe[])keys.Clone();
            Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
            if (time <= sorted[0].time)
                return sorted[0].value;
            for (int i = 1; i < sorted.Length; i++)
            {
                if (time <= sorted[i].time)
                {
                    Keyframe a = sorted[i - 1], b = sorted[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return sorted[sorted.Length - 1].value;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        // A new gradient is opaque white, as in Unity.
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                GradientColorKey[] keys = (GradientColorKey[])colorKeys.Clone();
                Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
                c = keys[keys.Length - 1].color;
                if (time <= keys[0].time)
                    c = keys[0].color;
                else
                    for (int i = 1; i < keys.Length; i++)
                        if (time <= keys[i].time)
                        {
                            c = Color.LerpUnclamped(keys[i - 1].color, keys[i].color, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
                            break;
                        }
            }
            float alpha = 1f;
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                GradientAlphaKey[] keys = (GradientAlphaKey[])alphaKeys.Clone();
                Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
                alpha = keys[keys.Length - 1].alpha;
                if (time <= keys[0].time)
                    alpha = keys[0].alpha;
                else
                    for (int i = 1; i < keys.Length; i++)
                        if (time <= keys[i].time)
                        {
                            alpha = keys[i - 1].alpha + (keys[i].alpha - keys[i - 1].alpha) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                            break;
                        }
            }
            return new Color(c.r, c.g, c.b, alpha);
        }
    }
}
