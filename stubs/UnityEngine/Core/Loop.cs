// Stand-in for Unity's player loop (messages, coroutines, Invoke, deferred Destroy, scene loads), Time and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Object = UnityEngine.Object;
using UnityEngine;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Kill()
        {
            done = true;
            owner.routines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool doneValue;
        public AsyncOperation() { }
        internal AsyncOperation(bool done) => doneValue = done;
        /// <summary>
        /// Here isDone is only a flag set by the code that made the operation; Unity's
        /// AsyncOperation also reports progress, allowSceneActivation and a completed event, which
        /// this stub does not have.
        /// </summary>
        public virtual bool isDone { get => doneValue; protected set => doneValue = value; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Any value is stored in this stub, unlike Unity, which rejects a negative or very large
        /// timeScale with an out-of-range error.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // The step is used as given in this stub, unlike Unity, which caps deltaTime at
            // Time.maximumDeltaTime (a third of a second by default), so one long Step here moves
            // time by its full length.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}

namespace StandIn
{
    // The host's side of the Unity player: scene builders, the frame step, the object registry.
    public static class Player
    {
        public static readonly Dictionary<int, Action> SceneBuilders = new Dictionary<int, Action>();
        public static bool QuitRequested { get; internal set; }
        public static GameObject[] Objects => objects.Where(g => !g.destroyed).ToArray();
        public static event Action<string, string> LogReceived;
        public static bool EchoLogs = true;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static readonly List<(MonoBehaviour mb, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static int activeScene = -1, pendingScene = -1;
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Behaviour> pending = new List<Behaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int buildDepth;
        static bool quitDone;

        public static void BeginBuild() => buildDepth++;

        public static void EndBuild()
        {
            if (--buildDepth > 0)
            {
                return;
            }
            Behaviour[] list = pending.ToArray();
            pending.Clear();
            foreach (Behaviour b in list)
            {
                b.pending = false;
            }
            foreach (Behaviour b in list)
            {
                if (!b.destroyed && b.go.activeInHierarchy)
                {
                    Wake(b);
                }
            }
        }

        // Keeps a GameObject out of the scene as a prefab asset: no messages, not found, not unloaded; its clones are live.
        public static void MakePrefab(GameObject go)
        {
            bool was = go.activeInHierarchy;
            go.prefab = true;
            HierarchyChanged(go, was);
        }

        public static bool IsPrefab(GameObject go) => go.transform.root.gameObject.prefab;

        public static void Run(float seconds)
        {
            for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds * 60f)); i < n && !quitDone; i++)
            {
                Step(1f / 60f);
            }
            // A web request still in flight is waited for (at most 10 s of real time), as a user would.
            for (var t = System.Diagnostics.Stopwatch.StartNew(); UnityEngine.Networking.UnityWebRequest.InFlight > 0 && !quitDone && t.Elapsed.TotalSeconds < 10;)
            {
                Step(1f / 60f);
            }
        }

        public static void Step(float deltaTime)
        {
            // A frame takes its real duration, as in the player, so that work the code hands to threads
            // (file writes) and web requests go on at the pace the code expects.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(deltaTime));
            Time.Advance(deltaTime);
            HostInput.BeginFrame();
            for (int i = 0; i < behaviours.Count; i++)
            {
                if (behaviours[i] is MonoBehaviour mb && !mb.started && mb.enabledState && !mb.destroyed)
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator e)
                    {
                        StartRoutine(mb, e);
                    }
                }
            }
            // This loop sends no FixedUpdate, unlike Unity's player, which calls it on its fixed
            // timestep before Update, so code that moves things in FixedUpdate never runs here.
            Broadcast("Update");
            Resume(false);
            foreach (var inv in invokes.Where(i => i.at <= Time.time).ToArray())
            {
                invokes.Remove(inv);
                if (inv.mb != null)
                {
                    // A method name that is not found is skipped silently in this stub, unlike
                    // Unity, which logs that the invoked method couldn't be called.
                    Invoke(inv.mb, FindMethod(inv.mb.GetType(), inv.method), null);
                }
            }
            Broadcast("LateUpdate");
            Resume(true);
            for (int guard = 0; guard < 10 && destroys.Any(d => d.at <= Time.time); guard++)
            {
                foreach (var d in destroys.Where(d => d.at <= Time.time).ToArray())
                {
                    destroys.Remove(d);
                    DestroyNow(d.obj);
                }
            }
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadScene(index);
            }
            if (QuitRequested && !quitDone)
            {
                quitDone = true;
                foreach (Behaviour b in behaviours.ToArray().Where(b => !b.destroyed))
                {
                    Call(b, "OnApplicationQuit");
                }
                foreach (GameObject g in objects.Where(g => g.transform.parentT == null).ToArray())
                {
                    DestroyNow(g);
                }
            }
            HostInput.EndFrame();
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b is MonoBehaviour && b.started && b.enabledState && !b.destroyed)
                {
                    Call(b, message);
                }
            }
        }

        // Loads a scene now: unloads the roots not kept with DontDestroyOnLoad, then builds it (SceneManager.LoadScene waits for the end of the frame).
        public static void LoadScene(int index)
        {
            if (!SceneBuilders.TryGetValue(index, out Action build))
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded: no builder registered.");
                return;
            }
            foreach (GameObject g in objects.Where(g => g.transform.parentT == null && !g.keepOnLoad && !g.prefab).ToArray())
            {
                DestroyNow(g);
            }
            activeScene = index;
            BeginBuild();
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndBuild();
            }
        }

        internal static void Log(string kind, string message)
        {
            LogReceived?.Invoke(kind, message);
            if (EchoLogs)
            {
                Console.WriteLine($"[{kind}] {message}");
            }
        }

        // Messages are found by name on the object's class or its bases, private ones included.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
                }
                methods[(type, name)] = m;
            }
            return m;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static object Call(Object target, string message) => Invoke(target, FindMethod(target.GetType(), message), null);

        internal static void Added(Behaviour b)
        {
            behaviours.Add(b);
            if (buildDepth > 0)
            {
                b.pending = true;
                pending.Add(b);
            }
            else if (b.go.activeInHierarchy)
            {
                Wake(b);
            }
        }

        // Awake on first activation, then OnEnable if enabled.
        internal static void Wake(Behaviour b)
        {
            if (b.pending || b.destroyed || !b.go.activeInHierarchy)
            {
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabledValue && !b.enabledState && !b.destroyed && b.go.activeInHierarchy)
            {
                b.enabledState = true;
                Call(b, "OnEnable");
            }
        }

        internal static void HierarchyChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (!was && now)
            {
                Activate(go);
            }
            else if (was && !now)
            {
                Deactivate(go);
            }
        }

        static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b)
                {
                    Wake(b);
                }
            }
            foreach (Transform t in go.transform.children.ToArray())
            {
                if (t.go.activeSelfValue && go.activeInHierarchy)
                {
                    Activate(t.go);
                }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.enabledState)
                {
                    b.enabledState = false;
                    Call(b, "OnDisable");
                }
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
            foreach (Transform t in go.transform.children.ToArray())
            {
                if (t.go.activeSelfValue)
                {
                    Deactivate(t.go);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed || obj.destroying)
            {
                return;
            }
            obj.destroying = true;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                GameObject[] tree = go.Tree().ToArray();
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        EndComponent(c);
                    }
                }
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                foreach (GameObject g in tree)
                {
                    objects.Remove(g);
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                }
            }
            else if (obj is Transform)
            {
                obj.destroying = false;
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                EndComponent(c);
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Call(obj, "OnDisable");
                    Call(obj, "OnDestroy");
                }
                obj.destroyed = true;
            }
        }

        static void EndComponent(Component c)
        {
            if (c is Behaviour b && !b.ended)
            {
                b.ended = true;
                if (b.enabledState)
                {
                    b.enabledState = false;
                    Call(b, "OnDisable");
                }
                (b as MonoBehaviour)?.StopAllCoroutines();
                if (b.awoken)
                {
                    Call(b, "OnDestroy");
                }
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            owner.routines.Add(c);
            routines.Add(c);
            Advance(c);
            return c;
        }

        // Runs a coroutine until its next wait (nested enumerators run at once, as in Unity).
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Kill();
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.Kill();
                        foreach (Coroutine w in c.waiters.ToArray())
                        {
                            Advance(w);
                        }
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner)
                {
                    c.stack.Push(inner);
                    continue;
                }
                c.wait = y;
                c.frame = Time.frameCount;
                if (y is WaitForSeconds w4s)
                {
                    c.until = Time.time + w4s.seconds;
                }
                else if (y is Coroutine other && !other.done)
                {
                    other.waiters.Add(c);
                }
                return;
            }
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done || c.wait is WaitForEndOfFrame != endOfFrame || (c.frame >= Time.frameCount && !endOfFrame))
                {
                    continue;
                }
                bool ready = c.wait switch
                {
                    WaitForSeconds _ => Time.time >= c.until,
                    AsyncOperation op => op.isDone,
                    Coroutine other => other.done && !other.waiters.Contains(c),
                    _ => true,
                };
                if (ready)
                {
                    Advance(c);
                }
            }
            routines.RemoveAll(c => c.done);
        }
    }
}
