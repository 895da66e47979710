// Stand-in for the engine's Instantiate: copies a GameObject tree with its components field by field,
// re-pointing references inside the copied tree to the copies; other Objects are cloned member-wise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static partial class ObjectCloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Fields that belong to the engine's own bookkeeping: never copied.
        private static bool IsEngineOwned(Type declaring)
        {
            return declaring == typeof(Object) || declaring == typeof(Component) || declaring == typeof(Behaviour)
                || declaring == typeof(MonoBehaviour) || declaring == typeof(Transform) || declaring == typeof(GameObject)
                || declaring == typeof(ScriptableObject);
        }

        private static FieldInfo[] GetCopyFields(Type type)
        {
            FieldInfo[] fields;
            if (s_fieldCache.TryGetValue(type, out fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsEngineOwned(t))
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            s_fieldCache[type] = fields;
            return fields;
        }

        public static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component comp = original as Component;
            GameObject go = original as GameObject;
            if (comp != null)
            {
                go = comp.gameObject;
            }
            if (go == null)
            {
                return CloneLoose(original);
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(go, map);
            copy.name = go.name + "(Clone)";
            var copies = new List<KeyValuePair<Component, Component>>();
            foreach (KeyValuePair<object, object> kv in map)
            {
                Component src = kv.Key as Component;
                if (src != null && !(src is Transform && src.GetType() == typeof(Transform)))
                {
                    copies.Add(new KeyValuePair<Component, Component>(src, (Component)kv.Value));
                }
            }
            var seen = new Dictionary<object, object>(map, ReferenceEqualityComparer.Instance);
            foreach (KeyValuePair<Component, Component> kv in copies)
            {
                CopyFields(kv.Key, kv.Value, map, seen);
            }

            Transform ct = copy.m_transform;
            if (setPose)
            {
                if (parent != null)
                {
                    ct.SetParentRaw(parent);
                }
                ct.position = position;
                ct.rotation = rotation;
            }
            else if (parent != null)
            {
                if (worldSpace)
                {
                    Vector3 p = go.m_transform.position;
                    Quaternion r = go.m_transform.rotation;
                    ct.SetParentRaw(parent);
                    ct.position = p;
                    ct.rotation = r;
                }
                else
                {
                    ct.SetParentRaw(parent);
                }
            }

            // Register behaviours and wake the active ones.
            var behaviours = new List<MonoBehaviour>();
            CollectBehaviours(copy, behaviours);
            foreach (MonoBehaviour mb in behaviours)
            {
                EngineLoop.RegisterBehaviour(mb);
            }
            EngineLoop.RefreshActivation(copy);

            if (comp != null)
            {
                object mapped;
                return map.TryGetValue(comp, out mapped) ? (Object)mapped : null;
            }
            return copy;
        }

        private static void CollectBehaviours(GameObject go, List<MonoBehaviour> into)
        {
            foreach (Component c in go.m_components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    into.Add(mb);
                }
            }
            foreach (Transform child in go.m_transform.m_children)
            {
                CollectBehaviours(child.m_gameObject, into);
            }
        }

        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var copy = new GameObject(src.name, src.m_transform.GetType(), src.m_activeSelf);
            copy.layer = src.layer;
            map[src] = copy;
            Transform st = src.m_transform;
            Transform ct = copy.m_transform;
            ct.m_localPosition = st.m_localPosition;
            ct.m_localRotation = st.m_localRotation;
            ct.m_localScale = st.m_localScale;
            map[st] = ct;
            foreach (Component c in src.m_components)
            {
                if (c.m_destroyed || ReferenceEquals(c, st))
                {
                    continue;
                }
                // GetUninitializedObject runs no constructor and no field initializer, so each
                // field of the copy holds only what CopyFields writes. Unity constructs the new
                // component first, so fields it does not serialize keep their initializer values.
                Component nc = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                nc.RegisterNew();
                nc.m_gameObject = copy;
                Behaviour sb = c as Behaviour;
                if (sb != null)
                {
                    ((Behaviour)nc).m_enabled = sb.m_enabled;
                }
                MonoBehaviour nmb = nc as MonoBehaviour;
                if (nmb != null)
                {
                    InitMonoBehaviourState(nmb);
                }
                copy.m_components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.m_children)
            {
                if (child.m_destroyed)
                {
                    continue;
                }
                GameObject cc = CopyTree(child.m_gameObject, map);
                Transform cct = cc.m_transform;
                cct.m_parent = ct;
                ct.m_children.Add(cct);
            }
            return copy;
        }

        private static readonly FieldInfo s_coroutineListField = typeof(MonoBehaviour).GetField("m_coroutines", BindingFlags.Instance | BindingFlags.NonPublic);

        private static void InitMonoBehaviourState(MonoBehaviour mb)
        {
            // Uninitialized objects skip field initializers: give the engine list its instance.
            s_coroutineListField.SetValue(mb, new List<Coroutine>());
        }

        private static Object CloneLoose(Object original)
        {
            Type type = original.GetType();
            Object copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
            copy.RegisterNew();
            copy.name = original.name + "(Clone)";
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            CopyFields(original, copy, map, seen);
            return copy;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, Dictionary<object, object> seen)
        {
            foreach (FieldInfo f in GetCopyFields(src.GetType()))
            {
                // Every instance field below the engine types is copied, private and
                // [NonSerialized] ones included. Unity's Instantiate carries over only what its
                // serializer writes, and that never includes [NonSerialized] fields.
                object value = f.GetValue(src);
                f.SetValue(dst, CopyValue(value, map, seen));
            }
        }

        private static bool IsPlainDataClass(Type t)
        {
            if (t.IsValueType || t.IsArray || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t))
            {
                return false;
            }
            if (!t.IsSerializable || t.IsGenericType)
            {
                return false;
            }
            string ns = t.Namespace ?? string.Empty;
            if (ns == "System" || ns.StartsWith("System.") || ns == "Microsoft" || ns.StartsWith("Microsoft.") || t.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            return true;
        }

        private static object CopyValue(object value, Dictionary<object, object> map, Dictionary<object, object> seen)
        {
            if (value == null)
            {
                return null;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
            {
                return value;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            if (seen.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            if (t.IsValueType)
            {
                // Structs (vectors, colours, serializable structs) may hold references: copy field-wise
                // only when they do; plain numeric structs are returned as they are.
                if (!HasReferenceFields(t))
                {
                    return value;
                }
                object boxed = RuntimeHelpers.GetUninitializedObject(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    f.SetValue(boxed, CopyValue(f.GetValue(value), map, seen));
                }
                return boxed;
            }
            Array arr = value as Array;
            if (arr != null)
            {
                if (arr.Rank != 1)
                {
                    // Arrays of more than one dimension get a shallow Clone here, so their
                    // elements are shared with the original. Unity's serializer does not write
                    // such arrays at all.
                    return arr.Clone();
                }
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                seen[value] = na;
                for (int i = 0; i < arr.Length; i++)
                {
                    na.SetValue(CopyValue(arr.GetValue(i), map, seen), i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList nl = (IList)Activator.CreateInstance(t, src.Count);
                seen[value] = nl;
                foreach (object item in src)
                {
                    nl.Add(CopyValue(item, map, seen));
                }
                return nl;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic")
            {
                // Other collections (dictionaries, sets, queues) get their own shallow copy.
                Type def = t.GetGenericTypeDefinition();
                // These collections get a shallow copy here. Unity's serializer does not write
                // dictionaries, sets, queues or stacks, so its clones do not take such fields from
                // the original.
                if (def == typeof(Dictionary<,>) || def == typeof(HashSet<>) || def == typeof(Queue<>) || def == typeof(Stack<>) || def == typeof(SortedDictionary<,>) || def == typeof(LinkedList<>))
                {
                    object nc;
                    try
                    {
                        nc = CopyCollection(value, t, def);
                    }
                    catch (Exception)
                    {
                        nc = value;
                    }
                    seen[value] = nc;
                    return nc;
                }
                return value;
            }
            if (IsPlainDataClass(t))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                // The entry in seen is made before the fields are walked, so a cycle back to this
                // object ends at the copy. Each source object also yields one copy only, so two
                // fields that shared an instance still share one. Unity's serializer, without
                // SerializeReference, writes plain classes inline, which gives each field its own
                // copy.
                seen[value] = copy;
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                {
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(value), map, seen));
                    }
                }
                return copy;
            }
            return value;
        }

        private static object CopyCollection(object value, Type t, Type def)
        {
            if (def == typeof(Dictionary<,>))
            {
                object comparer = t.GetProperty("Comparer").GetValue(value);
                Type[] args = t.GetGenericArguments();
                Type dictIface = typeof(IDictionary<,>).MakeGenericType(args);
                Type cmpType = typeof(IEqualityComparer<>).MakeGenericType(args[0]);
                ConstructorInfo ctor = t.GetConstructor(new[] { dictIface, cmpType });
                return ctor.Invoke(new[] { value, comparer });
            }
            if (def == typeof(HashSet<>))
            {
                object comparer = t.GetProperty("Comparer").GetValue(value);
                Type[] args = t.GetGenericArguments();
                Type enumIface = typeof(IEnumerable<>).MakeGenericType(args);
                Type cmpType = typeof(IEqualityComparer<>).MakeGenericType(args[0]);
                ConstructorInfo ctor = t.GetConstructor(new[] { enumIface, cmpType });
                return ctor.Invoke(new[] { value, comparer });
            }
            if (def == typeof(Stack<>))
            {
                // A stack enumerates from the top: rebuild it in the same order.
                var items = new List<object>();
                foreach (object o in (IEnumerable)value)
                {
                    items.Insert(0, o);
                }
                object ns = Activator.CreateInstance(t);
                MethodInfo push = t.GetMethod("Push");
                foreach (object o in items)
                {
                    push.Invoke(ns, new[] { o });
                }
                return ns;
            }
            Type en = typeof(IEnumerable<>).MakeGenericType(t.GetGenericArguments()[0]);
            ConstructorInfo c2 = t.GetConstructor(new[] { en });
            return c2 != null ? c2.Invoke(new[] { value }) : value;
        }

        private static readonly Dictionary<Type, bool> s_refFieldCache = new Dictionary<Type, bool>();

        private static bool HasReferenceFields(Type t)
        {
            bool has;
            if (s_refFieldCache.TryGetValue(t, out has))
            {
                return has;
            }
            s_refFieldCache[t] = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (!ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && HasReferenceFields(ft)))
                {
                    has = true;
                    break;
                }
            }
            s_refFieldCache[t] = has;
            return has;
        }
    }
}
