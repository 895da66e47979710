// Stand-in for the engine's Gradient and AnimationCurve: keyed values that can be evaluated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public partial class Gradient
    {
        private GradientColorKey[] m_colorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_colorKeys.Clone(); }
            set { m_colorKeys = Sorted(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_alphaKeys.Clone(); }
            set { m_alphaKeys = Sorted(value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_colorKeys = Sorted(colorKeys);
            m_alphaKeys = Sorted(alphaKeys);
        }

        private static GradientColorKey[] Sorted(GradientColorKey[] keys)
        {
            GradientColorKey[] copy = keys != null ? (GradientColorKey[])keys.Clone() : new GradientColorKey[0];
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        private static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] copy = keys != null ? (GradientAlphaKey[])keys.Clone() : new GradientAlphaKey[0];
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_colorKeys.Length;
            if (n > 0)
            {
                if (time <= m_colorKeys[0].time)
                {
                    c = m_colorKeys[0].color;
                }
                else if (time >= m_colorKeys[n - 1].time)
                {
                    c = m_colorKeys[n - 1].color;
                }
                else
                {
                    for (int i = 0; i < n - 1; i++)
                    {
                        GradientColorKey k0 = m_colorKeys[i];
                        GradientColorKey k1 = m_colorKeys[i + 1];
                        if (time >= k0.time && time <= k1.time)
                        {
                            if (mode == GradientMode.Fixed)
                            {
                                c = k1.color;
                            }
                            else
                            {
                                float span = k1.time - k0.time;
                                c = Color.Lerp(k0.color, k1.color, span > 0f ? (time - k0.time) / span : 0f);
                            }
                            break;
                        }
                    }
                }
            }
            float alpha = 1f;
            int m = m_alphaKeys.Length;
            if (m > 0)
            {
                if (time <= m_alphaKeys[0].time)
                {
                    alpha = m_alphaKeys[0].alpha;
                }
                else if (time >= m_alphaKeys[m - 1].time)
                {
                    alpha = m_alphaKeys[m - 1].alpha;
                }
                else
                {
                    for (int i = 0; i < m - 1; i++)
                    {
                        GradientAlphaKey k0 = m_alphaKeys[i];
                        GradientAlphaKey k1 = m_alphaKeys[i + 1];
                        if (time >= k0.time && time <= k1.time)
                        {
                            if (mode == GradientMode.Fixed)
                            {
                                alpha = k1.alpha;
                            }
                            else
                            {
                                float span = k1.time - k0.time;
                                alpha = Mathf.Lerp(k0.alpha, k1.alpha, span > 0f ? (time - k0.time) / span : 0f);
                            }
                            break;
                        }
                    }
                }
            }
            c.a = alpha;
            return c;
        }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        private readonly List<Keyframe> m_keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null)
            {
                m_keys.AddRange(keys);
                m_keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public Keyframe[] keys
        {
            get { return m_keys.ToArray(); }
            set
            {
                m_keys.Clear();
                if (value != null)
                {
                    m_keys.AddRange(value);
                    m_keys.Sort((a, b) => a.time.CompareTo(b.time));
                }
            }
        }

        public int length { get { return m_keys.Count; } }

        public int AddKey(float time, float value)
        {
            return AddKey(new Keyframe(time, value));
        }

        public int AddKey(Keyframe key)
        {
            m_keys.Add(key);
            m_keys.Sort((a, b) => a.time.CompareTo(b.time));
            return m_keys.IndexOf(key);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }

        // Cubic Hermite between neighbouring keys.
        public float Evaluate(float time)
        {
            int n = m_keys.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1 || time <= m_keys[0].time)
            {
                return m_keys[0].value;
            }
            if (time >= m_keys[n - 1].time)
            {
                return m_keys[n - 1].value;
            }
            for (int i = 0; i < n - 1; i++)
            {
                Keyframe k0 = m_keys[i];
                Keyframe k1 = m_keys[i + 1];
                if (time >= k0.time && time <= k1.time)
                {
                    float dt = k1.time - k0.time;
                    if (dt <= 0f)
                    {
                        return k1.value;
                    }
                    float t = (time - k0.time) / dt;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    float h00 = 2f * t3 - 3f * t2 + 1f;
                    float h10 = t3 - 2f * t2 + t;
                    float h01 = -2f * t3 + 3f * t2;
                    float h11 = t3 - t2;
                    return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
                }
            }
            return m_keys[n - 1].value;
        }
    }
}
