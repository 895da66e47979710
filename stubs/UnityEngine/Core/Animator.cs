// Stand-in for the engine's Animator: keeps parameter values and speed; no animation is played.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }

        public int shortNameHash { get; set; }

        public float normalizedTime { get; set; }

        public float length { get; set; }

        public float speed { get; set; }

        public bool loop { get; set; }

        public int tagHash { get; set; }

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == tagHash;
        }
    }

    public partial class RuntimeAnimatorController : Object
    {
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();
        private int m_currentState;

        public float speed { get; set; } = 1f;

        public bool applyRootMotion { get; set; }

        public bool keepAnimatorStateOnDisable { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public int layerCount
        {
            get { return 1; }
        }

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

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            float v;
            return m_floats.TryGetValue(id, out v) ? v : 0f;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            m_floats[id] = value;
        }

        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            SetFloat(name, value);
        }

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            SetFloat(id, value);
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            int v;
            return m_ints.TryGetValue(id, out v) ? v : 0;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            m_ints[id] = value;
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

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            m_bools[id] = value;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            m_triggers.Add(id);
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            m_triggers.Remove(id);
        }

        public bool IsTriggerSet(string name)
        {
            return m_triggers.Contains(StringToHash(name));
        }

        public float GetLayerWeight(int layerIndex)
        {
            float w;
            return m_layerWeights.TryGetValue(layerIndex, out w) ? w : (layerIndex == 0 ? 1f : 0f);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            m_layerWeights[layerIndex] = weight;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_currentState = StringToHash(stateName);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_currentState = stateNameHash;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            m_currentState = StringToHash(stateName);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f)
        {
            m_currentState = stateHashName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = default(AnimatorStateInfo);
            info.shortNameHash = m_currentState;
            info.fullPathHash = m_currentState;
            info.speed = speed;
            info.length = 1f;
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return default(AnimatorStateInfo);
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public void Update(float deltaTime)
        {
        }

        public void Rebind()
        {
        }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return null;
        }
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftHand = 17,
        RightHand = 18
    }
}
