// Stand-in for the Unity engine: the frame loop in Unity's order (Awake, Start, Update,
// constraints, LateUpdate, coroutines, Invoke, end-of-frame destruction), MonoBehaviour, Time and
// the synchronization context that brings background completions to the main thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = PlayerLoop.FindMethod(GetType(), methodName);
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return StartCoroutine((IEnumerator) m.Invoke(this, args));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.stopped = true;
            }
        }

        /// <summary>
        /// This stub counts the delay in real time, while Unity counts it in scaled game time.
        /// </summary>
        public void Invoke(string methodName, float time) =>
            PlayerLoop.invokes.Add((this, methodName, Time.realtimeSinceStartup + time));

        public void CancelInvoke(string methodName) =>
            PlayerLoop.invokes.RemoveAll(i => i.target == this && i.method == methodName);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal bool stopped;
    }

    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool _isDone;

        public bool isDone
        {
            get => _isDone;
            internal set => _isDone = value;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float) PlayerLoop.clock.Elapsed.TotalSeconds;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>Callbacks posted from other threads run at the start of the next frame.</summary>
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

        /// <summary>
        /// In this stub, Send runs the callback at once on the calling thread, while Unity's
        /// context makes a background caller wait for the main thread to run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        public void RunPosted()
        {
            while (_queue.TryDequeue(out var item))
            {
                PlayerLoop.Safely(() => item.Item1(item.Item2));
            }
        }
    }

    /// <summary>
    /// The engine's loop. Objects built before Run are loaded together: Awake runs for all of them
    /// when the loop starts; after that Awake runs as objects are created or activated.
    /// </summary>
    public static class PlayerLoop
    {
        internal static bool loading = true;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<Object> ToDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly FrameSynchronizationContext Context = new FrameSynchronizationContext();
        private static double _lastFrame;

        public static bool QuitRequested { get; internal set; }

        internal static void Register(Component c)
        {
            if (!components.Contains(c))
            {
                components.Add(c);
            }
        }

        internal static void Unregister(Component c) => components.Remove(c);

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (!Methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name);
                }
                Methods[(type, name)] = m;
            }
            return m;
        }

        /// <summary>Calls a message method such as Update on a script if it has one; errors are logged.</summary>
        public static void SendMessage(Component c, string name, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m != null)
            {
                Safely(() => m.Invoke(c, m.GetParameters().Length == 0 ? null : args));
            }
        }

        internal static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        internal static void SendAwake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
            {
                mb.awoken = true;
                SendMessage(mb, "Awake");
            }
        }

        internal static void AwakeAll(GameObject root)
        {
            if (loading || root.isPrefab)
            {
                return;
            }
            foreach (GameObject go in root.Hierarchy(false).ToList())
            {
                go.components.ToList().ForEach(SendAwake);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !ToDestroy.Contains(obj))
            {
                ToDestroy.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.Hierarchy(true).ToList())
                {
                    g.destroyed = true;
                    sceneObjects.Remove(g);
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                        components.Remove(c);
                    }
                }
                go.transform.parentField?.children.Remove(go.transform);
                go.transform.parentField = null;
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                components.Remove(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>
        /// In this stub, only an unfinished AsyncOperation holds a coroutine back, and any other
        /// yielded object resumes it on the next frame. Unity instead waits out instructions such
        /// as WaitForSeconds or WaitForEndOfFrame until their moment comes.
        /// </summary>
        private static bool Ready(Coroutine co) => !(co.waitingFor is AsyncOperation op) || op.isDone;

        private static void Step(Coroutine co)
        {
            co.waitingFor = null;
            while (!co.stopped && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more = false;
                Safely(() => more = top.MoveNext());
                if (co.stopped)
                {
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingFor = top.Current;
                return;
            }
            co.stopped = true;
        }

        private static bool Live(Component c) => !c.destroyed && !c.gameObject.isPrefab && c.gameObject.activeInHierarchy;

        private static bool Runs(Component c) => Live(c) && (!(c is Behaviour b) || b.enabled);

        /// <summary>Sends Awake to everything built so far; called once when the loop starts.</summary>
        public static void Load()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            loading = false;
            foreach (GameObject go in sceneObjects.Where(g => g.transform.parent is null).ToList())
            {
                AwakeAll(go);
            }
            _lastFrame = clock.Elapsed.TotalSeconds;
        }

        /// <summary>One frame: posted callbacks, Start, Update, constraints, LateUpdate, coroutines, Invoke, destruction.</summary>
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float) Math.Min(now - _lastFrame, 0.3333333);
            _lastFrame = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            Context.RunPosted();

            List<Component> current = components.Where(Runs).ToList();
            foreach (Component c in current)
            {
                if (c is MonoBehaviour mb && !mb.started && Runs(mb))
                {
                    mb.started = true;
                    SendMessage(mb, "Start");
                }
            }
            foreach (Component c in current.Where(c => !(c is MonoBehaviour mb) || mb.started))
            {
                if (Runs(c))
                {
                    SendMessage(c, "Update");
                }
            }
            foreach (Animations.AimConstraint c in components.OfType<Animations.AimConstraint>().Where(Runs).ToList())
            {
                c.ApplyConstraint();
            }
            foreach (Component c in components.Where(Runs).OfType<MonoBehaviour>().Where(mb => mb.started).ToList())
            {
                if (Runs(c))
                {
                    SendMessage(c, "LateUpdate");
                }
            }
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.stopped = true;
                }
                else if (!co.stopped && Ready(co))
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(co => co.stopped);
            float t = Time.realtimeSinceStartup;
            foreach (var inv in invokes.Where(i => i.time <= t).ToList())
            {
                invokes.Remove(inv);
                if (!inv.target.destroyed)
                {
                    SendMessage(inv.target, inv.method);
                }
            }
            foreach (Object obj in ToDestroy.ToList())
            {
                DestroyNow(obj);
            }
            ToDestroy.Clear();
        }

        /// <summary>Sleeps out the rest of the frame's time at Application.targetFrameRate.</summary>
        public static void Pace()
        {
            // This stub paces a target of zero or below at 60 frames a second, while Unity's -1
            // leaves the rate to the platform, which runs unpaced on desktop.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double next = _lastFrame + 1.0 / fps;
            double wait = next - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        /// <summary>Sends a message to every live script that has the method, as the host does.</summary>
        public static void Broadcast(string name, params object[] args)
        {
            foreach (Component c in components.Where(Live).ToList())
            {
                if (c is MonoBehaviour)
                {
                    SendMessage(c, name, args);
                }
            }
        }
    }
}
