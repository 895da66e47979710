// Stand-in for the engine's GameObject: component list, active state, hierarchy lookups, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            InitTransform(typeof(Transform));
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        // Used by the cloner: a bare object that already has a transform of the given type.
        internal GameObject(string name, Type transformType, bool active)
        {
            this.name = name;
            m_activeSelf = active;
            InitTransform(transformType);
        }

        private void InitTransform(Type transformType)
        {
            Transform t = (Transform)ComponentFactory.Create(transformType);
            t.m_gameObject = this;
            m_transform = t;
            m_components.Add(t);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and reports an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf)
                {
                    return false;
                }
                Transform p = m_transform != null ? m_transform.m_parent : null;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        [Obsolete("Use activeSelf or activeInHierarchy")]
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            // Calling this on a destroyed GameObject silently does nothing in this stub, unlike
            // Unity, which throws a MissingReferenceException.
            if (m_destroyed || m_activeSelf == value)
            {
                return;
            }
            m_activeSelf = value;
            EngineLoop.RefreshActivation(this);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // On a destroyed GameObject this returns null, unlike Unity, which throws a
            // MissingReferenceException.
            if (m_destroyed || componentType == null)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_transform))
                {
                    return m_transform;
                }
                return ReplaceTransform(componentType);
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (need != null && GetComponent(need) == null)
                    {
                        AddComponent(need);
                    }
                }
            }
            Component c = ComponentFactory.Create(componentType);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        private Transform ReplaceTransform(Type transformType)
        {
            Transform old = m_transform;
            Transform t = (Transform)ComponentFactory.Create(transformType);
            t.m_gameObject = this;
            t.CopyHierarchyFrom(old);
            int idx = m_components.IndexOf(old);
            m_components[idx] = t;
            m_transform = t;
            old.m_destroyed = true;
            old.Unregister();
            return t;
        }

        public Component GetComponent(Type type)
        {
            if (type == null)
            {
                return null;
            }
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            object c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)c;
        }

        internal void CollectComponents(Type type, List<Component> into)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                {
                    into.Add(c);
                }
            }
        }

        private static T[] Cast<T>(List<Component> list)
        {
            var arr = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                arr[i] = (T)(object)list[i];
            }
            return arr;
        }

        internal void CollectInChildren(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            CollectComponents(type, into);
            if (firstOnly && into.Count > 0)
            {
                return;
            }
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                child.gameObject.CollectInChildren(type, includeInactive, into, firstOnly);
                if (firstOnly && into.Count > 0)
                {
                    return;
                }
            }
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list, true);
            return list.Count > 0 ? list[0] : null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)c;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list, false);
            return Cast<T>(list);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Transform t = m_transform;
            while (t != null)
            {
                GameObject go = t.gameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
                t = t.m_parent;
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            object c = GetComponentInParent(typeof(T), includeInactive);
            return c == null ? default(T) : (T)c;
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string[] parts = name.TrimStart('/').Split('/');
            foreach (Object o in LiveObjects())
            {
                GameObject go = o as GameObject;
                if (go == null || go.m_destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (name.StartsWith("/") && go.m_transform.m_parent != null)
                {
                    continue;
                }
                if (go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                // Check the path upwards.
                Transform t = go.m_transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.m_parent;
                    if (t == null || t.gameObject.name != parts[i])
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    return go;
                }
            }
            return null;
        }
    }

    internal static partial class ComponentFactory
    {
        public static Component Create(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot add component of type " + type.FullName);
            }
            return (Component)Activator.CreateInstance(type, true);
        }
    }
}
