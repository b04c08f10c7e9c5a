// Stand-in of Unity's player loop: object registry, lifecycle messages, frame steps and destroys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>The host API: runs frames, steps time, owns the object registry.</summary>
    public static partial class Engine
    {
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<Type, int> s_order = new Dictionary<Type, int>();
        static string s_projectRoot;
        static int s_background;
        static float s_fixedAccumulator;

        static Engine()
        {
            JsonUtility.ReferenceResolver = Resources.ResolveReference;
        }

        /// <summary>Runs after each frame (after destroys); later libraries hook SyncVar checks and the like here.</summary>
        public static event Action AfterFrame;

        /// <summary>Runs at the start of each frame, before posted actions and Start.</summary>
        public static event Action BeforeFrame;

        /// <summary>Runs at the end of Reset so other stand-in libraries can clear their state.</summary>
        public static event Action OnReset;

        /// <summary>Set by Application.Quit(); ends RunRealtime and the console player.</summary>
        public static bool QuitRequested { get; set; }

        public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;

        /// <summary>The repository folder (the one holding 002_Miveno).</summary>
        public static string ProjectRoot
        {
            get
            {
                if (s_projectRoot == null)
                {
                    for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    {
                        if (Directory.Exists(Path.Combine(d.FullName, "002_Miveno")))
                        {
                            s_projectRoot = d.FullName;
                            break;
                        }
                    }
                    s_projectRoot = s_projectRoot ?? Directory.GetCurrentDirectory();
                }
                return s_projectRoot;
            }
            set { s_projectRoot = value; }
        }

        /// <summary>Queues an action for the main thread at the start of the next frame (thread-safe).</summary>
        public static void Post(Action action)
        {
            s_posted.Enqueue(action);
        }

        /// <summary>Background work in flight (web requests...): while any, RunFor/RunUntil pace frames to real time.</summary>
        public static void BeginBackgroundWork() => Interlocked.Increment(ref s_background);
        public static void EndBackgroundWork() => Interlocked.Decrement(ref s_background);

        /// <summary>Destroys every object at once and clears time, input, assets and queues (between tests).</summary>
        public static void Reset()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            foreach (GameObject go in s_gameObjects.Where(g => g.transform.parent == null).ToArray())
            {
                try
                {
                    DestroyNow(go);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (GameObject go in s_gameObjects)
            {
                // Objects made while destroying (an OnDestroy reaching a lazy singleton) go too.
                go.m_destroyed = true;
                go.m_components.ForEach(c => c.m_destroyed = true);
            }
            foreach (ScriptableObject so in ScriptableObject.s_all)
            {
                so.m_destroyed = true;
            }
            ScriptableObject.s_all.Clear();
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_destroyQueue.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            while (s_posted.TryDequeue(out Action _))
            {
            }
            s_fixedAccumulator = 0f;
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetState();
            UnityEngine.EventSystems.EventSystem.ResetState();
            Assets.Clear();
            OnReset?.Invoke();
        }

        /// <summary>Runs one frame of dt seconds (scaled by Time.timeScale).</summary>
        public static void Step(float dt = 1f / 60f)
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Time.BeginFrame(dt);
            Input.BeginFrame();
            Safe(BeforeFrame);
            while (s_posted.TryDequeue(out Action a))
            {
                Safe(a);
            }
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_started && b.m_awoken && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    Messages.Send(b, "Start");
                }
            }
            s_fixedAccumulator += Time.deltaTime;
            // Frame catch-up is capped at five FixedUpdate steps per frame, and any time beyond
            // that stays in the accumulator. Unity bounds catch-up differently, through
            // Time.maximumDeltaTime.
            for (int i = 0; i < 5 && s_fixedAccumulator >= Time.fixedDeltaTime; i++)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixed = true;
                CallAll("FixedUpdate");
                Time.s_inFixed = false;
                RunCoroutines(CoroutinePhase.Fixed);
            }
            CallAll("Update");
            RunInvokes();
            RunCoroutines(CoroutinePhase.Update);
            CallAll("LateUpdate");
            RunCoroutines(CoroutinePhase.EndOfFrame);
            ProcessDestroys();
            Safe(AfterFrame);
        }

        /// <summary>Steps frames of dt until the given frame time has passed.</summary>
        public static void RunFor(float seconds, float dt = 1f / 60f)
        {
            Stopwatch sw = Stopwatch.StartNew();
            float elapsed = 0f;
            while (elapsed < seconds - 1e-6f)
            {
                Step(dt);
                elapsed += dt;
                Pace(sw, elapsed);
            }
        }

        /// <summary>Steps frames until done() is true (checked before and after each frame) or the frame time runs out.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds, float dt = 1f / 60f)
        {
            Stopwatch sw = Stopwatch.StartNew();
            float elapsed = 0f;
            while (!done())
            {
                if (elapsed >= timeoutSeconds)
                {
                    return false;
                }
                Step(dt);
                elapsed += dt;
                Pace(sw, elapsed);
            }
            return true;
        }

        /// <summary>Runs frames in real time (~60 fps) for the given seconds, or until Application.Quit().</summary>
        public static void RunRealtime(float seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            double last = 0;
            while (!QuitRequested && sw.Elapsed.TotalSeconds < seconds)
            {
                double now = sw.Elapsed.TotalSeconds;
                Step((float)Math.Min(0.1, Math.Max(now - last, 1.0 / 240)));
                last = now;
                double next = now + 1.0 / 60;
                int sleep = (int)((next - sw.Elapsed.TotalSeconds) * 1000);
                if (sleep > 0)
                {
                    Thread.Sleep(sleep);
                }
            }
        }

        static void Pace(Stopwatch sw, float frameElapsed)
        {
            if (Volatile.Read(ref s_background) > 0 || !s_posted.IsEmpty)
            {
                int ms = (int)((frameElapsed - sw.Elapsed.TotalSeconds) * 1000);
                Thread.Sleep(Math.Max(1, Math.Min(ms, 100)));
            }
        }

        static void Safe(Action a)
        {
            if (a == null)
            {
                return;
            }
            foreach (Action d in a.GetInvocationList())
            {
                try
                {
                    d();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (b.m_started && b.isActiveAndEnabled && Messages.Has(b, message))
                {
                    Messages.Call(b, message);
                }
            }
        }

        /// <summary>Calls a message (e.g. OnApplicationQuit) on every active behaviour that has it.</summary>
        public static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (b.isActiveAndEnabled)
                {
                    Messages.Call(b, message);
                }
            }
        }

        internal static Type FindType(string name)
        {
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false);
                if (t != null)
                {
                    return t;
                }
            }
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(x => x != null).ToArray();
                }
                Type t = types.FirstOrDefault(x => x.Name == name);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        internal static int RootIndex(Transform t) => s_gameObjects.Where(g => g.transform.parent == null).Select(g => g.transform).ToList().IndexOf(t);

        // ---- objects and lifecycle ----

        internal static void InitGameObject(GameObject go, bool rect)
        {
            Transform t = rect ? new RectTransform() : new Transform();
            t.m_go = go;
            go.m_transform = t;
            go.m_components.Add(t);
            s_gameObjects.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type, bool lifecycle)
        {
            if (Object.IsNull(go) || type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + type + " to " + go);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_transform is RectTransform))
                {
                    ReplaceTransform(go);
                }
                return go.m_transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && go.GetComponent(req) == null)
                    {
                        AddComponent(go, req, lifecycle);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_go = go;
            go.m_components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Register(mb);
                if (lifecycle && go.activeInHierarchy)
                {
                    Awaken(mb);
                    if (mb.m_enabled && !mb.m_destroyed && go.activeInHierarchy && !mb.m_enableCalled)
                    {
                        EnableBehaviour(mb);
                    }
                }
            }
            return c;
        }

        static void ReplaceTransform(GameObject go)
        {
            Transform old = go.m_transform;
            RectTransform rt = new RectTransform();
            rt.m_go = go;
            rt.CopyLocalFrom(old);
            rt.m_parent = old.m_parent;
            if (old.m_parent != null)
            {
                List<Transform> siblings = old.m_parent.m_children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (Transform child in old.m_children)
            {
                child.m_parent = rt;
                rt.m_children.Add(child);
            }
            old.m_children.Clear();
            old.m_destroyed = true;
            go.m_components[go.m_components.IndexOf(old)] = rt;
            go.m_transform = rt;
        }

        static void Register(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            if (!s_order.TryGetValue(type, out int order))
            {
                // Call order comes only from the DefaultExecutionOrder attribute, cached per type.
                // Unity also applies the project's Script Execution Order settings, which this
                // stub ignores.
                DefaultExecutionOrder a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                order = s_order[type] = a != null ? a.order : 0;
            }
            int i = s_behaviours.Count;
            while (i > 0 && s_order[s_behaviours[i - 1].GetType()] > order)
            {
                i--;
            }
            s_behaviours.Insert(i, mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Send(mb, "Awake");
            }
        }

        internal static void EnableBehaviour(MonoBehaviour mb)
        {
            Awaken(mb);
            if (!mb.m_enableCalled && mb.m_enabled && !mb.m_destroyed)
            {
                mb.m_enableCalled = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (mb.m_enableCalled)
            {
                mb.m_enableCalled = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        static void CollectActive(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform.m_children.ToArray())
            {
                if (c.m_go.activeSelf)
                {
                    CollectActive(c.m_go, list);
                }
            }
        }

        static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform.m_children.ToArray())
            {
                CollectAll(c.m_go, list);
            }
        }

        /// <summary>A GameObject's activeInHierarchy changed: Awake/OnEnable or OnDisable (and coroutines stop) below it.</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            List<GameObject> list = new List<GameObject>();
            CollectActive(go, list);
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_destroyed)
                    {
                        continue;
                    }
                    if (nowActive)
                    {
                        if (!g.activeInHierarchy)
                        {
                            break;
                        }
                        Awaken(mb);
                        if (mb.m_enabled && g.activeInHierarchy)
                        {
                            EnableBehaviour(mb);
                        }
                    }
                    else
                    {
                        DisableBehaviour(mb);
                        StopCoroutines(mb, co => true);
                    }
                }
            }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void ProcessDestroys()
        {
            if (s_destroyQueue.Count == 0)
            {
                return;
            }
            float now = Time.time;
            List<KeyValuePair<Object, float>> due = s_destroyQueue.Where(p => p.Value <= now + 1e-6f).ToList();
            s_destroyQueue.RemoveAll(p => p.Value <= now + 1e-6f);
            foreach (KeyValuePair<Object, float> p in due)
            {
                if (!Object.IsNull(p.Key))
                {
                    DestroyNow(p.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the Transform component is not allowed (" + t.name + "); destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    Messages.Call(so, "OnDisable");
                    Messages.Call(so, "OnDestroy");
                    so.m_destroyed = true;
                    ScriptableObject.s_all.Remove(so);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed)
            {
                return;
            }
            if (go.activeInHierarchy)
            {
                ActivationChanged(go, false);
            }
            List<GameObject> all = new List<GameObject>();
            CollectAll(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb, co => true);
                        CancelInvoke(mb, null);
                        if (mb.m_awoken)
                        {
                            Messages.Send(mb, "OnDestroy");
                        }
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour mb)
                    {
                        s_behaviours.Remove(mb);
                    }
                }
                g.m_destroyed = true;
                s_gameObjects.Remove(g);
            }
            go.transform.m_parent?.m_children.Remove(go.transform);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (c.gameObject.activeInHierarchy)
                {
                    DisableBehaviour(mb);
                }
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
                if (mb.m_awoken)
                {
                    Messages.Send(mb, "OnDestroy");
                }
                s_behaviours.Remove(mb);
            }
            c.m_destroyed = true;
            c.gameObject.m_components.Remove(c);
        }
    }
}
