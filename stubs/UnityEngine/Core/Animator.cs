// Stand-in for the engine's Animator, RuntimeAnimatorController and AnimationClip: keeps parameter values
// and speed; a trigger named as one of the controller's clips plays that clip, whose only content is the
// root motion it gives while it plays (no poses).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float length { get; internal set; }

        // Root motion per second, in the animated object's own space.
        public Vector3 averageSpeed { get; internal set; }

        internal AnimationClip(string clipName, float clipLength, Vector3 rootSpeed)
        {
            name = clipName;
            length = clipLength;
            averageSpeed = rootSpeed;
        }
    }

    public partial class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private AnimationClip m_clip;
        private float m_clipTime;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // Root motion velocity of the last evaluation, in world space.
        public Vector3 velocity { get; private set; }

        public bool isInitialized
        {
            get { return true; }
        }

        public static int StringToHash(string name)
        {
            if (name == null)
            {
                return 0;
            }
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name)
                {
                    h = (h ^ c) * 16777619;
                }
                return h;
            }
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            bool v;
            return m_bools.TryGetValue(id, out v) && v;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            m_triggers.Add(id);
            if (runtimeAnimatorController == null)
            {
                return;
            }
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
            {
                if (StringToHash(clip.name) == id)
                {
                    m_clip = clip;
                    m_clipTime = 0f;
                }
            }
        }

        // Evaluates the clip being played over deltaTime.
        public void Update(float deltaTime)
        {
            velocity = m_clip != null ? transform.rotation * (m_clip.averageSpeed * speed) : Vector3.zero;
            m_clipTime += deltaTime * speed;
            if (m_clip != null && m_clipTime >= m_clip.length)
            {
                m_clip = null;
            }
        }
    }
}
