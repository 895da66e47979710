// Stand-in for the engine's player loop: runs the life-cycle messages (Awake, OnEnable, Start, Update,
// LateUpdate, FixedUpdate, OnDisable, OnDestroy) by reflection, coroutines and end-of-frame
// destruction. Step advances one frame; Reset clears the world for tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        private sealed partial class MessageSet
        {
            public MethodInfo Awake;
            public MethodInfo OnEnable;
            public MethodInfo Start;
            public MethodInfo Update;
            public MethodInfo LateUpdate;
            public MethodInfo FixedUpdate;
            public MethodInfo OnDisable;
            public MethodInfo OnDestroy;
        }

        private sealed partial class PendingDestroy
        {
            public Object Target;
            public float Due;
        }

        private static readonly object s_waitFrame = new object();
        private static readonly object s_waitEndOfFrame = new object();
        private static readonly object s_waitFixed = new object();
        private static readonly object s_waitTime = new object();

        private static readonly Dictionary<Type, MessageSet> s_messageCache = new Dictionary<Type, MessageSet>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> s_pendingDestroy = new List<PendingDestroy>();
        private static float s_fixedAccumulator;
        private static bool s_inStep;

        // When true, exceptions thrown by behaviour messages are rethrown instead of logged.
        public static bool ThrowExceptions { get; set; }

        // Number of exceptions that behaviour messages have thrown (and that were logged).
        public static int ExceptionCount { get; private set; }

        // ---- Public API ----

        public static void Step(float deltaTime = 0.02f)
        {
            if (s_inStep)
            {
                return;
            }
            s_inStep = true;
            try
            {
                Time.BeginFrame(deltaTime);

                RunStarts();

                // The fixed steps catch up with the frame's clock, so the two stay within one fixed step.
                s_fixedAccumulator += Time.deltaTime;
                float fixedDt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
                // The catch-up loop has no upper limit in this stub. One large deltaTime therefore
                // runs every fixed step that fits into it: a 1.0 frame with a 0.02 fixed step
                // gives about 50 FixedUpdate calls in a single Step. Unity instead caps a frame's
                // catch-up at Time.maximumDeltaTime.
                while (s_fixedAccumulator + 1e-6f >= fixedDt)
                {
                    s_fixedAccumulator -= fixedDt;
                    Time.s_inFixedStep = true;
                    Time.s_fixedTime += fixedDt;
                    try
                    {
                        RunMessage(m => m.FixedUpdate);
                    }
                    finally
                    {
                        Time.s_inFixedStep = false;
                    }
                    RunCoroutines(s_waitFixed);
                }

                RunMessage(m => m.Update);
                RunCoroutines(s_waitFrame);
                RunMessage(m => m.LateUpdate);
                RunCoroutines(s_waitEndOfFrame);
                RunPendingDestroys();
                s_behaviours.RemoveAll(b => b.m_destroyed);
                Input.EndFrame();
            }
            finally
            {
                s_inStep = false;
            }
        }

        // Destroys every GameObject (with its components) that is not kept with DontDestroyOnLoad, as
        // a new scene does; drops timers and coroutines, and sets time back to zero. ScriptableObjects
        // and plain assets are kept.
        public static void Reset()
        {
            foreach (Object o in Object.SnapshotLive())
            {
                GameObject go = o as GameObject;
                if (go != null && !go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_fixedAccumulator = 0f;
            ExceptionCount = 0;
            Time.ResetClock();
            Input.ResetAll();
            Random.InitState(12345);
        }

        // ---- Message lookup ----

        private static MethodInfo FindParameterless(Type type, string name, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        private static MessageSet GetMessages(Type type)
        {
            MessageSet set;
            if (!s_messageCache.TryGetValue(type, out set))
            {
                Type stop = typeof(MonoBehaviour).IsAssignableFrom(type) ? typeof(MonoBehaviour) : typeof(ScriptableObject);
                set = new MessageSet
                {
                    Awake = FindParameterless(type, "Awake", stop),
                    OnEnable = FindParameterless(type, "OnEnable", stop),
                    Start = FindParameterless(type, "Start", stop),
                    Update = FindParameterless(type, "Update", stop),
                    LateUpdate = FindParameterless(type, "LateUpdate", stop),
                    FixedUpdate = FindParameterless(type, "FixedUpdate", stop),
                    OnDisable = FindParameterless(type, "OnDisable", stop),
                    OnDestroy = FindParameterless(type, "OnDestroy", stop)
                };
                s_messageCache[type] = set;
            }
            return set;
        }

        private static object Call(MethodInfo method, object target, object[] args = null)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                Exception inner = ex.InnerException ?? ex;
                ExceptionCount++;
                if (ThrowExceptions)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
                }
                Debug.LogException(inner);
                return null;
            }
        }

        // ---- Life cycle ----

        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            s_behaviours.Add(mb);
            RefreshBehaviour(mb);
        }

        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            s_behaviours.Add(mb);
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (go == null || go.m_destroyed)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_destroyed)
                {
                    RefreshBehaviour(mb);
                }
            }
            if (go.m_transform == null)
            {
                return;
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                RefreshActivation(child.m_gameObject);
            }
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            GameObject go = mb.m_gameObject;
            if (mb.m_destroyed || go == null || go.m_destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            MessageSet set = GetMessages(mb.GetType());
            if (active && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(set.Awake, mb);
                if (mb.m_destroyed || go.m_destroyed)
                {
                    return;
                }
                active = go.activeInHierarchy;
            }
            bool shouldEnable = active && mb.m_enabled && mb.m_awoken;
            if (shouldEnable && !mb.m_enableCalled)
            {
                mb.m_enableCalled = true;
                Call(set.OnEnable, mb);
            }
            else if (!shouldEnable && mb.m_enableCalled)
            {
                mb.m_enableCalled = false;
                Call(set.OnDisable, mb);
                if (!go.activeInHierarchy)
                {
                    StopCoroutinesOf(mb);
                }
            }
        }

        internal static void AwakeScriptableObject(ScriptableObject so)
        {
            MessageSet set = GetMessages(so.GetType());
            Call(set.Awake, so);
            if (!so.m_destroyed)
            {
                Call(set.OnEnable, so);
            }
        }

        private static void RunStarts()
        {
            // Behaviours enabled by a Start get their own Start in the same pass.
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_destroyed || mb.m_started || !mb.m_enableCalled)
                    {
                        continue;
                    }
                    any = true;
                    mb.m_started = true;
                    object result = Call(GetMessages(mb.GetType()).Start, mb);
                    IEnumerator routine = result as IEnumerator;
                    if (routine != null && !mb.m_destroyed)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
                if (!any)
                {
                    break;
                }
            }
        }

        private static void RunMessage(Func<MessageSet, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_destroyed || !mb.m_started || !mb.m_enableCalled)
                {
                    continue;
                }
                MethodInfo m = pick(GetMessages(mb.GetType()));
                if (m != null)
                {
                    Call(m, mb);
                }
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (mb.m_destroyed || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (mb.m_gameObject != null ? mb.m_gameObject.name : "") + "' is inactive!");
                return null;
            }
            var co = new Coroutine();
            co.m_owner = mb;
            co.m_root = routine;
            co.m_stack.Push(routine);
            mb.m_coroutines.Add(co);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void StopCoroutinesOf(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.m_coroutines)
            {
                c.m_stopped = true;
            }
            mb.m_coroutines.Clear();
        }

        private static void Finish(Coroutine co)
        {
            co.m_done = true;
            co.m_wait = null;
            if (co.m_owner != null)
            {
                co.m_owner.m_coroutines.Remove(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            while (true)
            {
                if (co.m_stopped || co.m_owner == null || co.m_owner.m_destroyed)
                {
                    Finish(co);
                    return;
                }
                if (co.m_stack.Count == 0)
                {
                    Finish(co);
                    return;
                }
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception ex)
                {
                    ExceptionCount++;
                    if (ThrowExceptions)
                    {
                        throw;
                    }
                    Debug.LogException(ex);
                    Finish(co);
                    return;
                }
                if (!moved)
                {
                    co.m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current == null)
                {
                    co.m_wait = s_waitFrame;
                    co.m_waitUntil = Time.frameCount;
                    return;
                }
                WaitForSeconds wfs = current as WaitForSeconds;
                if (wfs != null)
                {
                    co.m_wait = s_waitTime;
                    co.m_waitUntil = Time.time + wfs.m_Seconds;
                    return;
                }
                if (current is WaitForEndOfFrame)
                {
                    co.m_wait = s_waitEndOfFrame;
                    return;
                }
                if (current is WaitForFixedUpdate)
                {
                    co.m_wait = s_waitFixed;
                    return;
                }
                Coroutine other = current as Coroutine;
                if (other != null)
                {
                    co.m_wait = other;
                    return;
                }
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                co.m_wait = s_waitFrame;
                co.m_waitUntil = Time.frameCount;
                return;
            }
        }

        private static bool IsReady(Coroutine co, object phase)
        {
            object w = co.m_wait;
            if (w == s_waitTime)
            {
                return phase == s_waitFrame && Time.time + 1e-5f >= co.m_waitUntil;
            }
            if (w == s_waitFrame)
            {
                return phase == s_waitFrame && Time.frameCount > (int)co.m_waitUntil;
            }
            Coroutine other = w as Coroutine;
            if (other != null)
            {
                return phase == s_waitFrame && other.m_done;
            }
            return w == phase;
        }

        private static void RunCoroutines(object phase)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done)
                {
                    continue;
                }
                if (co.m_stopped || co.m_owner == null || co.m_owner.m_destroyed)
                {
                    Finish(co);
                    continue;
                }
                if (IsReady(co, phase))
                {
                    Advance(co);
                }
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // ---- Destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            obj.m_markedForDestroy = true;
            s_pendingDestroy.Add(new PendingDestroy { Target = obj, Due = delay > 0f ? Time.time + delay : float.NegativeInfinity });
        }

        private static void RunPendingDestroys()
        {
            for (int round = 0; round < 8 && s_pendingDestroy.Count > 0; round++)
            {
                var due = new List<PendingDestroy>();
                foreach (PendingDestroy p in s_pendingDestroy)
                {
                    if (p.Due <= Time.time + 1e-5f)
                    {
                        due.Add(p);
                    }
                }
                if (due.Count == 0)
                {
                    break;
                }
                foreach (PendingDestroy p in due)
                {
                    s_pendingDestroy.Remove(p);
                }
                foreach (PendingDestroy p in due)
                {
                    if (!p.Target.m_destroyed)
                    {
                        DestroyNow(p.Target);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.m_destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform && c.m_gameObject != null && ReferenceEquals(c.m_gameObject.m_transform, c))
                {
                    Debug.LogError("Destroying the Transform of a GameObject is not allowed; destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                if (c.m_gameObject != null)
                {
                    c.m_gameObject.m_components.Remove(c);
                }
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                MessageSet set = GetMessages(so.GetType());
                Call(set.OnDisable, so);
                Call(set.OnDestroy, so);
            }
            obj.m_destroyed = true;
            obj.Unregister();
        }

        private static void DisableTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_enableCalled && !mb.m_destroyed)
                {
                    mb.m_enableCalled = false;
                    Call(GetMessages(mb.GetType()).OnDisable, mb);
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                DisableTree(child.m_gameObject);
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            DisableTree(go);
            DestroyTree(go);
            Transform t = go.m_transform;
            if (t.m_parent != null)
            {
                t.m_parent.m_children.Remove(t);
            }
        }

        private static void DestroyTree(GameObject go)
        {
            if (go.m_destroyed)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                DestroyTree(child.m_gameObject);
            }
            go.m_transform.m_destroyed = true;
            go.m_transform.Unregister();
            go.m_components.Clear();
            go.m_destroyed = true;
            go.Unregister();
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_destroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                MessageSet set = GetMessages(mb.GetType());
                if (mb.m_enableCalled)
                {
                    mb.m_enableCalled = false;
                    Call(set.OnDisable, mb);
                }
                StopCoroutinesOf(mb);
                if (mb.m_awoken)
                {
                    Call(set.OnDestroy, mb);
                }
            }
            c.m_destroyed = true;
            c.Unregister();
        }
    }
}
