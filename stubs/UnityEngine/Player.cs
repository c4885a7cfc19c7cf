// Stand-in for the Unity player's frame loop: MonoBehaviour messages (Awake on activation,
// OnEnable, Start before the first Update, Update, LateUpdate, OnGUI, OnDisable, OnDestroy,
// OnApplicationQuit, OnApplicationPause), coroutines (nested IEnumerator, yield null,
// WaitForSeconds, WaitForEndOfFrame, WWW, Coroutine) and delayed Destroy. The start program
// drives it with Player.Run or Player.Step. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_resumeTime;
        internal bool m_done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            m_coroutines.Add(co);
            Player.Advance(co);
            return co;
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in m_coroutines)
            {
                co.m_done = true;
            }
            m_coroutines.Clear();
        }
        public static void print(object message) { Debug.Log(message); }

        internal override Component CloneFor(GameObject go)
        {
            MonoBehaviour c = (MonoBehaviour)base.CloneFor(go);
            c.m_awoken = c.m_started = false;
            c.m_coroutines = new List<Coroutine>();
            return c;
        }
    }

    /// <summary>The frame loop and the scene's bookkeeping.</summary>
    public static class Player
    {
        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static readonly object[] s_noArgs = new object[0];
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static bool s_firstFrame = true;

        /// <summary>Game seconds per frame (Time.deltaTime).</summary>
        public static float FrameTime = 1f / 30f;
        /// <summary>When true, Run sleeps so frames follow the wall clock.</summary>
        public static bool Paced = false;

        internal static float RealTime { get { return (float)s_clock.Elapsed.TotalSeconds; } }
        internal static IEnumerable<GameObject> Roots() { return s_roots.ToArray(); }
        internal static void RegisterRoot(GameObject go)
        {
            if (!go.m_isAsset && !s_roots.Contains(go))
            {
                s_roots.Add(go);
            }
        }
        internal static void UnregisterRoot(GameObject go) { s_roots.Remove(go); }

        /// <summary>Runs frames until Application.Quit or maxFrames (0: no limit); returns the frame count run.</summary>
        public static int Run(int maxFrames)
        {
            int n = 0;
            while (!Application.s_quitting && (maxFrames <= 0 || n < maxFrames))
            {
                float start = RealTime;
                Step();
                ++n;
                if (Paced)
                {
                    int ms = (int)((FrameTime - (RealTime - start)) * 1000f);
                    if (ms > 0)
                    {
                        Thread.Sleep(ms);
                    }
                }
            }
            if (Application.s_quitting)
            {
                Broadcast("OnApplicationQuit", null);
            }
            return n;
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (!s_firstFrame)
            {
                // Game time advances by the fixed FrameTime whatever the real frame took, and the
                // first Step leaves Time untouched, while Unity measures deltaTime from the real
                // frame duration.
                Time.s_deltaTime = FrameTime;
                Time.s_time += FrameTime;
                Time.s_frameCount++;
            }
            s_firstFrame = false;
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (Runs(mb) && !mb.m_started)
                {
                    mb.m_started = true;
                    Invoke(mb, "Start", null);
                }
            }
            // Step sends no FixedUpdate and runs no physics step, unlike Unity's frame loop.
            Phase("Update");
            ResumeCoroutines(false);
            Phase("LateUpdate");
            ProcessDestroys();
            // OnGUI runs once per frame with a single Repaint event, while Unity calls it at least
            // twice per frame, Layout then Repaint, plus once per input event.
            Event.current = new Event(EventType.Repaint);
            Phase("OnGUI");
            ResumeCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationPause(paused) to every live behaviour.</summary>
        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_awoken)
                {
                    Invoke(mb, message, arg);
                }
            }
        }

        static bool Runs(MonoBehaviour mb) { return !mb.m_destroyed && mb.m_awoken && mb.enabled && mb.gameObject.activeInHierarchy; }

        static void Phase(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (Runs(mb) && mb.m_started)
                {
                    Invoke(mb, message, null);
                }
            }
        }

        /// <summary>Calls the named message method if the behaviour has one; exceptions are logged.</summary>
        internal static bool Invoke(MonoBehaviour mb, string message, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null)
            {
                return false;
            }
            try
            {
                object[] args = m.GetParameters().Length == 0 ? s_noArgs : new object[] { arg };
                object ret = m.Invoke(mb, args);
                if (ret is IEnumerator && mb.gameObject.activeInHierarchy)
                {
                    mb.StartCoroutine((IEnumerator)ret);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        static MethodInfo FindMethod(Type type, string message)
        {
            string key = type.FullName + ":" + message;
            MethodInfo m;
            if (!s_methods.TryGetValue(key, out m))
            {
                for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name == message && mi.GetParameters().Length <= 1)
                        {
                            m = mi;
                            break;
                        }
                    }
                }
                s_methods[key] = m;
            }
            return m;
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            s_behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy)
            {
                Awaken(mb);
            }
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Invoke(mb, "Awake", null);
            }
            if (!mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
            {
                Invoke(mb, "OnEnable", null);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.m_awoken || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            Invoke(mb, b.enabled ? "OnEnable" : "OnDisable", null);
        }

        /// <summary>Awake/OnEnable or OnDisable down a hierarchy whose active-in-hierarchy state changed.</summary>
        internal static void HierarchyActivation(GameObject go, bool active)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed)
                {
                    continue;
                }
                if (active)
                {
                    Awaken(mb);
                }
                else
                {
                    if (mb.m_awoken && mb.enabled)
                    {
                        Invoke(mb, "OnDisable", null);
                    }
                    mb.StopAllCoroutines();
                }
            }
            for (int i = 0; i < go.transform.childCount; ++i)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (child.activeSelf)
                {
                    HierarchyActivation(child, active);
                }
            }
        }

        internal static void ActivateClone(GameObject go)
        {
            RegisterBehaviours(go);
            if (go.activeInHierarchy)
            {
                HierarchyActivation(go, true);
            }
        }

        static void RegisterBehaviours(GameObject go)
        {
            foreach (Component c in go.m_components)
            {
                if (c is MonoBehaviour)
                {
                    s_behaviours.Add((MonoBehaviour)c);
                }
            }
            for (int i = 0; i < go.transform.childCount; ++i)
            {
                RegisterBehaviours(go.transform.GetChild(i).gameObject);
            }
        }

        internal static void DestroyComponent(Component c, bool active)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (active && mb.m_awoken && mb.enabled)
                {
                    Invoke(mb, "OnDisable", null);
                }
                mb.StopAllCoroutines();
                if (mb.m_awoken)
                {
                    Invoke(mb, "OnDestroy", null);
                }
                s_behaviours.Remove(mb);
            }
            c.m_destroyed = true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, float> p in s_pendingDestroy.ToArray())
            {
                if (p.Value <= Time.time)
                {
                    s_pendingDestroy.Remove(p);
                    if (p.Key)
                    {
                        p.Key.DestroyNow();
                    }
                }
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                foreach (Coroutine co in mb.m_coroutines.ToArray())
                {
                    if (!co.m_done && Ready(co, endOfFrame))
                    {
                        Advance(co);
                    }
                }
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.m_wait;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (w is WaitForSeconds)
            {
                return Time.time >= co.m_resumeTime;
            }
            if (w is WWW)
            {
                return ((WWW)w).isDone;
            }
            if (w is Coroutine)
            {
                return ((Coroutine)w).m_done;
            }
            return true;
        }

        /// <summary>Runs the coroutine to its next yield; nested enumerators run as part of it.</summary>
        internal static void Advance(Coroutine co)
        {
            while (co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co.m_stack.Clear();
                    break;
                }
                if (!more)
                {
                    co.m_stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    co.m_stack.Push((IEnumerator)y);
                    continue;
                }
                co.m_wait = y;
                if (y is WaitForSeconds)
                {
                    float s = ((WaitForSeconds)y).m_Seconds;
                    co.m_resumeTime = s >= float.MaxValue / 2 ? float.PositiveInfinity : Time.time + s;
                }
                return;
            }
            co.m_done = true;
            co.m_owner.m_coroutines.Remove(co);
        }
    }
}
