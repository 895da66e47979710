// Stand-in for the engine's Transform: parent/children, local and world position/rotation/scale,
// point and direction conversion, Find by path, SetParent.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        protected Transform()
        {
        }

        internal void CopyHierarchyFrom(Transform old)
        {
            m_localPosition = old.m_localPosition;
            m_localRotation = old.m_localRotation;
            m_localScale = old.m_localScale;
            m_parent = old.m_parent;
            if (m_parent != null)
            {
                int i = m_parent.m_children.IndexOf(old);
                if (i >= 0)
                {
                    m_parent.m_children[i] = this;
                }
            }
            m_children.AddRange(old.m_children);
            foreach (Transform c in m_children)
            {
                c.m_parent = this;
            }
            old.m_children.Clear();
            old.m_parent = null;
        }

        // ---- Local values ----

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        // ---- World values ----

        public Vector3 position
        {
            get
            {
                return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            }
            set
            {
                m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
            }
        }

        public Quaternion rotation
        {
            get
            {
                return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            }
            set
            {
                m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
            }
        }

        public Vector3 lossyScale
        {
            get
            {
                // World scale here is the per-axis product of the local scales up the chain, with
                // rotation ignored; Unity derives lossyScale from the full world matrix, so the
                // two differ under a rotated parent with non-uniform scale.
                return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        // ---- Conversions ----

        private static Vector3 DivideSafe(Vector3 v, Vector3 s)
        {
            return new Vector3(
                s.x != 0f ? v.x / s.x : 0f,
                s.y != 0f ? v.y / s.y : 0f,
                s.z != 0f ? v.z / s.z : 0f);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            return DivideSafe(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                m_localRotation = m_localRotation * q;
            }
            else
            {
                Quaternion world = rotation;
                rotation = world * (Quaternion.Inverse(world) * q * world);
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        // ---- Hierarchy ----

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent) || m_destroyed)
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make a transform a child of itself or of its own child.");
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                m_localScale = parent == null ? worldScale : DivideSafe(worldScale, parent.lossyScale);
            }
            if (m_gameObject != null)
            {
                EngineLoop.RefreshActivation(m_gameObject);
            }
        }

        // Attaches under a parent keeping the local values, without activation messages (used by the cloner).
        internal void SetParentRaw(Transform parent)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_children[index];
        }

        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform found = null;
                foreach (Transform c in t.m_children)
                {
                    if (c.gameObject.name == part)
                    {
                        found = c;
                        break;
                    }
                }
                if (found == null)
                {
                    return null;
                }
                t = found;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            Transform t = this;
            while (t != null)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
                t = t.m_parent;
            }
            return false;
        }

        public int GetSiblingIndex()
        {
            // A transform with no parent always gives 0 here, unlike Unity, where a root object
            // gives its position among the scene's root objects.
            return m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }
    }

    public partial class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }
}
