// Stand-in for the engine's base Object: name, instance id, destroyed-equals-null semantics,
// the registry of live objects, Instantiate/Destroy and the object finders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None = 0
    }

    public partial class Object
    {
        private static int s_nextInstanceId = 1;
        internal static readonly List<Object> s_live = new List<Object>();
        internal static readonly HashSet<Object> s_liveSet = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        private string m_objectName = string.Empty;
        internal int m_instanceId;
        internal bool m_destroyed;
        internal bool m_markedForDestroy;
        internal bool m_dontDestroyOnLoad;

        public Object()
        {
            RegisterNew();
        }

        internal void RegisterNew()
        {
            m_instanceId = s_nextInstanceId++;
            m_destroyed = false;
            m_markedForDestroy = false;
            if (s_liveSet.Add(this))
            {
                s_live.Add(this);
            }
        }

        private static int s_deadCount;

        // Removal is lazy: the list is compacted once many entries are dead (destroyed objects are skipped
        // by every walk over it).
        internal void Unregister()
        {
            if (s_liveSet.Remove(this))
            {
                s_deadCount++;
                if (s_deadCount > 256 && s_deadCount > s_live.Count / 2)
                {
                    s_live.RemoveAll(o => !s_liveSet.Contains(o));
                    s_deadCount = 0;
                }
            }
        }

        // Walks the live objects without copying; the callback must not create or destroy objects.
        internal static IEnumerable<Object> LiveObjects()
        {
            int n = s_live.Count;
            for (int i = 0; i < n && i < s_live.Count; i++)
            {
                Object o = s_live[i];
                if (!o.m_destroyed)
                {
                    yield return o;
                }
            }
        }

        public virtual string name
        {
            get { return m_objectName; }
            set { m_objectName = value ?? string.Empty; }
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == o;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a);
            bool bAlive = IsAlive(b);
            if (!aAlive || !bAlive)
            {
                return !aAlive && !bAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            // allowDestroyingAssets is ignored in this stub, so any live object is destroyed.
            // Unity refuses to destroy assets unless it is true.
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target))
            {
                return;
            }
            // This stub only sets a flag. Unity also moves the target's GameObject into a separate
            // scene that outlives scene loads, and accepts only root GameObjects or components on
            // them.
            target.m_dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, false, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, true, true, position, rotation);
        }

        // ---- Finders ----

        internal static List<Object> SnapshotLive()
        {
            var list = new List<Object>(s_live.Count);
            foreach (Object o in s_live)
            {
                if (!o.m_destroyed)
                {
                    list.Add(o);
                }
            }
            return list;
        }

        internal static List<T> FindAll<T>(Type type, bool includeInactive) where T : class
        {
            var result = new List<T>();
            foreach (Object o in LiveObjects())
            {
                if (o.m_destroyed || !type.IsInstanceOfType(o))
                {
                    continue;
                }
                if (!includeInactive)
                {
                    GameObject go = o as GameObject;
                    Component c = o as Component;
                    if (c != null)
                    {
                        go = c.gameObject;
                    }
                    if (go != null && !go.activeInHierarchy)
                    {
                        continue;
                    }
                    Behaviour b = o as Behaviour;
                    if (b != null && !b.enabled)
                    {
                        continue;
                    }
                }
                T item = o as T;
                if (item != null)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return FindAll<T>(typeof(T), false).ToArray();
        }
    }
}
