// Stand-in for UnityEngine (Unity engine): the player loop. The host and the tests advance it with
// EngineLoop.Tick(seconds); it runs Start, Update, coroutines, tweens, LateUpdate, end-of-frame
// coroutines and destroys, and the actions other threads Post to it. Also the coroutine and
// yield-instruction types.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>While a scene builds or an Instantiate copies, the scripts whose Awake waits for it to finish.</summary>
        internal static List<MonoBehaviour> deferred;
        /// <summary>The scene whose builder is running; new GameObjects belong to it.</summary>
        internal static SceneData buildingScene;
        /// <summary>Set while placeholders are made: new GameObjects are inert assets.</summary>
        internal static bool creatingInert;

        /// <summary>Raised each Tick after coroutines and before LateUpdate, with the unscaled step (DOTween updates on it).</summary>
        public static event Action<float> Updating;
        /// <summary>Raised by Reset before the objects are destroyed (DOTween kills its tweens on it).</summary>
        public static event Action Resetting;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs the action on the loop's thread during the next Tick. Safe from any thread.</summary>
        public static void Post(Action action) { posted.Enqueue(action); }

        /// <summary>
        /// A prefab asset for the host, standing in for the project's missing one: an inert GameObject
        /// carrying the given components; it gets no messages, Instantiate gives a live copy. Like any
        /// blank placeholder (and its copies), asked for a component it lacks it gains a blank one.
        /// Children are other prefabs parented under it.
        /// </summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, true) { placeholder = true };
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>Advances one frame of the given length in seconds.</summary>
        public static void Tick(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);

            int n = posted.Count;
            Action action;
            while (n-- > 0 && posted.TryDequeue(out action)) Run(action);

            // A scene loaded now starts next frame (an object it destroys in Awake never starts).
            MonoBehaviour[] starting = behaviours.ToArray();
            SceneManager.ProcessOperations();

            foreach (MonoBehaviour mb in starting)
            {
                if (mb.destroyed || !mb.enabledSent || mb.started) continue;
                mb.started = true;
                object r = Send(mb, "Start");
                if (r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
            }
            SendToRunning("Update");

            foreach (Coroutine c in coroutines.ToArray()) c.Advance(false);

            if (Updating != null) Run(() => Updating(deltaSeconds));

            SendToRunning("LateUpdate");

            foreach (Coroutine c in coroutines.ToArray()) c.Advance(true);
            coroutines.RemoveAll(c => c.done);

            DestroyDue();
        }

        /// <summary>Destroys every object (sending OnDisable/OnDestroy), then clears scenes, PlayerPrefs in memory, time, input and posted actions.</summary>
        public static void Reset()
        {
            if (Resetting != null) Run(Resetting);
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Action a;
            while (posted.TryDequeue(out a)) { }
            deferred = null;
            buildingScene = null;
            SceneManager.Clear();
            Cloning.ClearSharedBlanks();
            PlayerPrefs.Unload();
            Time.Clear();
            Input.Clear();
            Random.InitState(0);
            QuitRequested = false;
        }

        public static void SendApplicationPause(bool paused) { SendToAwake("OnApplicationPause", paused); }
        public static void SendApplicationFocus(bool focused) { SendToAwake("OnApplicationFocus", focused); }
        public static void SendApplicationQuit() { SendToAwake("OnApplicationQuit", null); }

        static void SendToRunning(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.enabledSent && mb.started) Send(mb, message);
        }

        static void SendToAwake(string message, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy) Send(mb, message, arg);
        }

        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Calls the script's message method if it has one (private or public, declared on its class or a base class); exceptions are logged.</summary>
        internal static object Send(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = FindMessage(mb.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
                return null;
            }
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            Dictionary<string, MethodInfo> methods;
            if (!messageCache.TryGetValue(type, out methods)) messageCache[type] = methods = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            if (methods.TryGetValue(message, out found)) return found;
            bool takesBool = message == "OnApplicationPause" || message == "OnApplicationFocus";
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != message || m.IsGenericMethod) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (takesBool && ps.Length == 1 && ps[0].ParameterType == typeof(bool))) { found = m; break; }
                }
            }
            methods[message] = found;
            return found;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == owner && (routine == null || c.routine == routine)) c.done = true;
        }

        internal static void QueueDestroy(Object obj, float due)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, due));
        }

        static void DestroyDue()
        {
            var due = new List<Object>();
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (destroyQueue[i].Value <= Time.time)
                {
                    due.Add(destroyQueue[i].Key);
                    destroyQueue.RemoveAt(i--);
                }
            }
            foreach (Object o in due)
                if (!o.destroyed) DestroyNow(o);
        }

        /// <summary>Destroys now: OnDisable then OnDestroy to the scripts that were enabled / awake, children included.</summary>
        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                    if (!(c is Transform)) DestroyNow(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.transform.destroyed = true;
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            var comp = obj as Component;
            if (comp is Transform) return;
            var mb = comp as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(mb, null);
                if (mb.enabledSent) { mb.enabledSent = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            if (comp != null) comp.gameObject.components.Remove(comp);
            obj.destroyed = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float until = -1f;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested, at once) and
    /// what the top one waits for. Stopped when its script is destroyed or its object deactivated.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitFor;
        int yieldFrame;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
            yieldFrame = -1;
        }

        bool Ready(bool endOfFrame)
        {
            if (waitFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= yieldFrame) return false;
            var w = waitFor as WaitForSeconds;
            if (w != null) return Time.time >= resumeTime;
            var op = waitFor as AsyncOperation;
            if (op != null) return op.isDone;
            var co = waitFor as Coroutine;
            if (co != null) return co.done;
            return true;
        }

        internal void Advance(bool endOfFrame)
        {
            if (done) return;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (yieldFrame >= 0 && !Ready(endOfFrame)) return;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    done = true;
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    stack.Push((IEnumerator)y);
                    continue;
                }
                waitFor = y;
                yieldFrame = Time.frameCount;
                var w = y as WaitForSeconds;
                if (w != null) resumeTime = Time.time + w.seconds;
                return;
            }
        }
    }
}
