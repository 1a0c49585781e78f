// Stand-in for the Unity engine's player loop (not a Unity type): the host clock, frames, the script
// lifecycle (Awake, Start, Update, OnDestroy), coroutines, Invoke, Instantiate, Destroy and scene loads,
// and the queue on which the SDK stand-ins answer. The start (host/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Length of one frame on the host clock.</summary>
        public const int FrameMs = 100;

        public static long ClockMs { get; private set; }
        public static int FrameCount { get; private set; }
        public static string ActiveScene { get; private set; } = "";

        /// <summary>What a player sees.</summary>
        public static TextWriter Out = Console.Out;
        /// <summary>Debug.Log lines.</summary>
        public static TextWriter Log = Console.Error;
        /// <summary>Exceptions thrown by scripts and Debug.LogError lines, as the Unity console keeps them.</summary>
        public static readonly List<string> Errors = new List<string>();

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, long due)> invokes = new List<(MonoBehaviour, string, long)>();
        private static readonly List<(long due, long seq, Action action)> posted = new List<(long, long, Action)>();
        private static readonly List<Func<bool>> tickers = new List<Func<bool>>();
        private static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<Action> resetHandlers = new List<Action>();
        private static object pendingScene;
        private static long postSeq;
        private static int building;

        public static void Show(string line) => Out.WriteLine(line);

        public static void RegisterScene(int index, string name, Action build) => scenes[index] = (name, build);

        /// <summary>A stand-in that keeps static state registers here so that Reset clears it.</summary>
        public static void OnReset(Action handler)
        {
            if (!resetHandlers.Contains(handler)) resetHandlers.Add(handler);
        }

        /// <summary>Back to a clean engine: no objects, no queued work, clock at zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); pendingDestroy.Clear(); coroutines.Clear();
            invokes.Clear(); posted.Clear(); tickers.Clear(); Errors.Clear();
            pendingScene = null; building = 0; ClockMs = 0; FrameCount = 0;
            ActiveScene = "";
            Input.Clear();
            foreach (Action handler in resetHandlers.ToList()) handler();
        }

        public static IEnumerable<GameObject> AllObjects => objects.Where(o => !o.destroyed).ToList();

        /// <summary>
        /// When no active object has the name, an inactive one is still returned. Unity's
        /// GameObject.Find only finds active objects.
        /// </summary>
        public static GameObject Find(string name) =>
            objects.Where(o => !o.destroyed && o.name == name).OrderByDescending(o => o.activeInHierarchy).FirstOrDefault();

        #region Frames

        /// <summary>Runs frames until the host clock has gone on by the given time.</summary>
        public static void Run(double seconds)
        {
            long end = ClockMs + (long)Math.Round(seconds * 1000);
            while (ClockMs < end) Step();
        }

        /// <summary>One frame: answers due, Start, Update, coroutines, Invoke, tweens, then the end of the frame.</summary>
        public static void Step()
        {
            RunOnLoop(() =>
            {
                ClockMs += FrameMs;
                FrameCount++;
                RunPosted();
                StartPending();
                // Update is the only per-frame message sent. LateUpdate and FixedUpdate, which
                // Unity also calls, are never sent by this loop.
                foreach (MonoBehaviour mb in behaviours.ToList())
                    if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, "Update");
                Input.EndFrame();
                StepCoroutines();
                RunInvokes();
                foreach (Func<bool> tick in tickers.ToList())
                    if (!Guard(tick)) tickers.Remove(tick);
                EndOfFrame();
            });
        }

        /// <summary>
        /// Runs an action as part of the player loop, on the thread that drives it: the main thread. As in
        /// Unity, a plain task continuation started there runs on the thread pool.
        /// </summary>
        public static void RunOnLoop(Action action)
        {
            mainThread = Environment.CurrentManagedThreadId;
            Guard(action);
        }

        private static int mainThread;

        /// <summary>The engine's objects may be changed on the main thread only, as in Unity.</summary>
        internal static void MainThreadOnly(string member)
        {
            if (mainThread != 0 && Environment.CurrentManagedThreadId != mainThread)
                throw new InvalidOperationException(member + " can only be called from the main thread.");
        }

        /// <summary>Runs tasks on the frame loop, as the main thread.</summary>
        public static TaskScheduler MainThreadScheduler => LoopScheduler.Instance;

        /// <summary>Queues an answer to run on the frame loop, in the order queued, after the given delay.</summary>
        public static void Post(Action action, double delaySeconds = 0)
        {
            posted.Add((ClockMs + (long)Math.Round(delaySeconds * 1000), postSeq++, action));
        }

        /// <summary>Called once a frame until it returns false.</summary>
        public static void AddTicker(Func<bool> tick) => tickers.Add(tick);

        private static void RunPosted()
        {
            var due = posted.Where(p => p.due <= ClockMs).OrderBy(p => p.due).ThenBy(p => p.seq).ToList();
            foreach (var p in due)
            {
                posted.Remove(p);
                Guard(p.action);
            }
        }

        private static void StartPending()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = behaviours.Where(mb => !mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
                }
            }
        }

        private static void EndOfFrame()
        {
            ProcessDestroys();
            if (pendingScene != null)
            {
                object scene = pendingScene;
                pendingScene = null;
                LoadNow(scene);
                ProcessDestroys();
            }
        }

        #endregion

        #region Script calls

        internal static bool Guard(Func<bool> f)
        {
            try { return f(); }
            catch (Exception e) { ReportException(e); return false; }
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { ReportException(e); }
        }

        public static void ReportException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Errors.Add(e.GetType().Name + ": " + e.Message);
            Log.WriteLine("Exception: " + e);
        }

        /// <summary>Finds a method of a script by name, private ones and those of base classes included.</summary>
        public static MethodInfo FindMethod(Type type, string name, int paramCount = -1)
        {
            var key = (type, name, paramCount);
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (paramCount < 0 || m.GetParameters().Length == paramCount));
                if (found != null) break;
            }
            return methodCache[key] = found;
        }

        /// <summary>Calls a script's method by name if it has one, as the engine calls its messages.</summary>
        public static object Call(MonoBehaviour target, string method, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), method, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (Exception e) { ReportException(e); return null; }
        }

        /// <summary>Sends a message to every active script that has a method of that name.</summary>
        public static void SendToAll(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy && FindMethod(mb.GetType(), method, args.Length) != null)
                    Call(mb, method, args);
        }

        #endregion

        #region Lifecycle

        internal static void Register(GameObject go)
        {
            MainThreadOnly("new GameObject");
            objects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.GetType().Assembly != typeof(Engine).Assembly) FillSerializedFields(mb, 0);
                behaviours.Add(mb);
                if (building == 0 && mb.gameObject.activeInHierarchy) Awake(mb);
            }
        }

        /// <summary>
        /// As Unity's deserializer does for a script: serialized strings, lists, arrays, UnityEvents and
        /// [Serializable] classes that are still null get an empty value.
        /// </summary>
        private static void FillSerializedFields(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    object value = null;
                    if (ft == typeof(string)) value = "";
                    else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) value = Activator.CreateInstance(ft);
                    else if (depth < 3 && ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(ft);
                        FillSerializedFields(value, depth + 1);
                    }
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        private static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            // Only Awake is sent here. OnEnable and OnDisable, which Unity calls when a script is
            // enabled or its object is activated or deactivated, are never sent by this engine.
            Call(mb, "Awake");
        }

        /// <summary>While building (a scene or a copy), Awake waits until the fields are filled in.</summary>
        public static void BeginBuild() => building++;

        public static void EndBuild()
        {
            if (--building > 0) return;
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Awake(mb);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            var subtree = go.GetComponentsInChildren<MonoBehaviour>();
            if (now)
            {
                if (building == 0)
                    foreach (MonoBehaviour mb in subtree)
                        if (mb.gameObject.activeInHierarchy) Awake(mb);
            }
            else
            {
                foreach (MonoBehaviour mb in subtree) StopAllCoroutines(mb);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
                foreach (GameObject g in all)
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken) Call(mb, "OnDestroy");
                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) Forget(c);
                    objects.Remove(g);
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                Forget(c);
                c.gameObject.components.Remove(c);
            }
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                StopAllCoroutines(mb);
                invokes.RemoveAll(i => i.owner == mb);
            }
        }

        #endregion

        #region Scenes

        internal static void LoadScene(object scene)
        {
            MainThreadOnly("LoadScene");
            pendingScene = scene;
        }

        /// <summary>Loads a scene at once, as the start does for the first one.</summary>
        public static void LoadNow(object scene)
        {
            RunOnLoop(() =>
            {
                var entry = scene is int index ? scenes.Where(s => s.Key == index).ToList() : scenes.Where(s => s.Value.name == (string)scene).ToList();
                if (entry.Count == 0) throw new ArgumentException("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
                foreach (GameObject go in objects.Where(o => !o.destroyed && o.transform.parent is null && !o.keptOnLoad).ToList())
                    DestroyNow(go);
                ActiveScene = entry[0].Value.name;
                Show("-- scene " + ActiveScene + " --");
                BeginBuild();
                try { entry[0].Value.build(); }
                finally { EndBuild(); }
            });
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                ReportException(new Exception("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!"));
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner && c.root == routine)) co.done = true;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            // The owner is ignored, so any script can stop the coroutine. In Unity, StopCoroutine
            // works only on the MonoBehaviour that started it.
            if (routine != null) routine.done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner)) co.done = true;
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && co.lastFrame != FrameCount && co.Ready()) Advance(co);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs a coroutine up to its next wait; a nested IEnumerator runs to its end first.</summary>
        private static void Advance(Coroutine co)
        {
            co.lastFrame = FrameCount;
            co.waitingOn = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { ReportException(e); co.done = true; break; }
                if (co.done) break;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                if (current is WaitForSecondsRealtime real) co.resumeAtMs = ClockMs + (long)Math.Round(real.time * 1000);
                else if (current is WaitForSeconds wait) co.resumeAtMs = ClockMs + (long)Math.Round(wait.time * 1000);
                else co.resumeAtMs = 0;
                co.waitingOn = current;
                break;
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) =>
            invokes.Add((owner, method, ClockMs + (long)Math.Round(time * 1000)));

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invokes.Any(i => i.owner == owner && i.method == method);

        private static void RunInvokes()
        {
            foreach (var inv in invokes.Where(i => i.due <= ClockMs).OrderBy(i => i.due).ToList())
            {
                if (!invokes.Remove(inv)) continue;
                if (!inv.owner.destroyed) Call(inv.owner, inv.method);
            }
        }

        #endregion

        #region Instantiate

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            BeginBuild();
            GameObject copy;
            try
            {
                copy = CopyHierarchy(source, null, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            }
            finally { EndBuild(); }
            return original is GameObject ? copy : map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { tag = source.tag, layer = source.layer };
            copy.activeFlag = source.activeFlag;
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.eulerAngles = from.eulerAngles;
            if (from is RectTransform rf && to is RectTransform rt)
            {
                rt.offsetMin = rf.offsetMin; rt.sizeDelta = rf.sizeDelta;
            }
            if (parent != null) { to.parentTransform = parent; parent.children.Add(to); }
            map[source] = copy;
            map[from] = to;
            foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.go = copy;
                copy.components.Add(cc);
                ComponentAdded(cc);
                map[c] = cc;
            }
            foreach (Transform child in from.children.ToList())
                CopyHierarchy(child.gameObject, to, map);
            return copy;
        }

        /// <summary>
        /// Copies what Unity serializes: for the game's scripts their public and [SerializeField] fields,
        /// for the engine's own components all their state. References into the copied hierarchy point
        /// at the copies, and each copy gets its own UnityEvents (with the persistent listeners).
        /// </summary>
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour bf) ((Behaviour)to).enabled = bf.enabled;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = engineType || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), true);
                    if (!serialized || f.IsInitOnly && !engineType) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Material m: return new Material(m);
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case UnityEventBase e: return e.CopyFor(o => !(o is null) && map.TryGetValue(o, out Object m) ? m : o);
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
                // Other values are shared between the original and the copy, including instances
                // of [Serializable] classes. Unity's Instantiate gives the copy its own instance
                // of each serialized class.
                default: return value;
            }
        }

        #endregion

        /// <summary>Runs tasks on the frame loop (Firebase's continuations on the main thread).</summary>
        private sealed class LoopScheduler : TaskScheduler
        {
            public static readonly LoopScheduler Instance = new LoopScheduler();

            protected override void QueueTask(Task task) => Post(() => TryExecuteTask(task));
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) =>
                !taskWasPreviouslyQueued && Environment.CurrentManagedThreadId == mainThread && TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => Enumerable.Empty<Task>();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal long resumeAtMs;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case WaitForSecondsRealtime _:
                case WaitForSeconds _:
                    return Engine.ClockMs >= resumeAtMs;
                case Coroutine other:
                    return other.done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                default:
                    return true;
            }
        }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float time;
        public WaitForSeconds(float seconds) { time = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float time;
        public WaitForSecondsRealtime(float time) { this.time = time; }
        /// <summary>
        /// keepWaiting is always false here. In Unity it stays true until the real time has passed;
        /// here Advance and Coroutine.Ready time this wait by the host clock instead, as for
        /// WaitForSeconds.
        /// </summary>
        public override bool keepWaiting => false;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
}
