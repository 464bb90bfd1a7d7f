// Stand-in for Unity's engine (UnityEngine): the player loop that the host drives, one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        public static IReadOnlyList<GameObject> Roots { get { return roots; } }
        static readonly List<Routine> theRoutines = new List<Routine>();
        static readonly List<(MonoBehaviour owner, string method, float due)> theInvokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Object> theDestroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> theMethods = new Dictionary<(Type, string), MethodInfo>();
        static string thePendingScene;
        static Collider2D thePressedCollider;

        // Where the host keeps its scenes, as layout files named <scene>.json.
        public static string ScenesFolder = "Scenes";

        // Every line the stand-ins print, for the host and tests to read back.
        public static readonly List<string> Output = new List<string>();

        // Stand-ins that keep state of their own clear it here.
        public static event Action Resetting;

        // A scene object's path, as the host names it.
        public static string PathOf(GameObject go)
        {
            return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
        }

        public static void Print(string line)
        {
            Output.Add(line);
            Console.WriteLine(line);
        }

        // The scene's active game objects, depth first.
        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var root in roots.ToList())
                foreach (var t in root.transform.Walk())
                    if (t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        internal static void AddRoot(GameObject go)
        {
            go.inScene = true;
            roots.Add(go);
        }

        // Awake (once) and OnEnable for every behaviour that has become active in the hierarchy.
        internal static void Activate(GameObject go)
        {
            foreach (var t in go.transform.Walk().ToList())
            {
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!t.gameObject.activeInHierarchy || b.destroyed) break;
                    bool first = !b.awoken;
                    b.awoken = true;
                    if (first) Call(b, "Awake");
                    if (b.enabled && !b.destroyed) Call(b, "OnEnable");
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var b in go.transform.Walk().SelectMany(t => t.gameObject.components).OfType<MonoBehaviour>().ToList())
            {
                if (b.awoken && b.enabled) Call(b, "OnDisable");
                StopCoroutines(b);
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (theMethods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            return theMethods[(type, name)] = found;
        }

        // Calls a message method by name, as Unity does; true when the behaviour has one.
        public static bool Call(Component target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object a = arg;
            if (ps.Length == 1 && a != null && !ps[0].ParameterType.IsInstanceOfType(a))
                a = Convert.ChangeType(a, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            object result;
            try { result = m.Invoke(target, ps.Length == 0 ? null : new[] { a }); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            return true;
        }

        #region Frames

        /// <summary>
        /// Each Step runs one frame with no FixedUpdate and no physics step, both of which Unity
        /// would run alongside Update; the host gets only Start, Update, coroutines, due Invokes
        /// and LateUpdate, in that order.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            MouseMessages();
            var behaviours = SceneObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours)
            {
                if (b.destroyed || b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours)
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var r in theRoutines.ToList()) r.Tick();
            foreach (var inv in theInvokes.ToList())
            {
                if (Time.time < inv.due) continue;
                theInvokes.Remove(inv);
                if (!inv.owner.destroyed) Call(inv.owner, inv.method);
            }
            foreach (var b in behaviours)
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            Input.EndFrame();
            EndOfFrame();
        }

        /// <summary>
        /// Only OnMouseUp is sent, to the 2D collider under the pointer when button 0 went down,
        /// found by point casts from enabled cameras, highest depth first; Unity also sends
        /// OnMouseDown, OnMouseDrag, OnMouseEnter, OnMouseOver, OnMouseExit and OnMouseUpAsButton,
        /// and checks 3D colliders too.
        /// </summary>
        static void MouseMessages()
        {
            if (Input.GetMouseButtonDown(0))
            {
                thePressedCollider = null;
                foreach (var cam in SceneObjects().SelectMany(g => g.components).OfType<Camera>().Where(c => c.enabled).OrderByDescending(c => c.depth))
                {
                    var world = cam.ScreenToWorldPoint(Input.mousePosition);
                    var hit = Physics2D.Raycast(new Vector2(world.x, world.y), Vector2.zero, 0);
                    if (hit.collider != null) { thePressedCollider = hit.collider; break; }
                }
            }
            if (Input.GetMouseButtonUp(0) && thePressedCollider != null)
            {
                var pressed = thePressedCollider;
                thePressedCollider = null;
                if (pressed.gameObject.activeInHierarchy) pressed.gameObject.SendMessage("OnMouseUp");
            }
        }

        static void EndOfFrame()
        {
            while (theDestroyQueue.Count > 0)
            {
                var obj = theDestroyQueue[0];
                theDestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            if (thePendingScene != null)
            {
                var scene = thePendingScene;
                thePendingScene = null;
                LoadScene(scene);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!theDestroyQueue.Contains(obj)) theDestroyQueue.Add(obj);
        }

        public static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (var t in go.transform.Walk().Reverse().ToList())
                    foreach (var c in t.gameObject.components.ToList()) RemoveComponent(c, active);
                foreach (var t in go.transform.Walk().ToList()) t.gameObject.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                RemoveComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void RemoveComponent(Component c, bool active)
        {
            if (c is MonoBehaviour b && b.awoken)
            {
                if (active && b.enabled) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            if (c is MonoBehaviour mb) { StopCoroutines(mb); theInvokes.RemoveAll(i => i.owner == mb); }
            c.destroyed = true;
        }

        #endregion

        #region Scenes and the application

        // Loads a scene now: every root not kept with DontDestroyOnLoad goes, the scene's objects come.
        public static void LoadScene(string name)
        {
            // Unlike Unity's SceneManager.LoadScene, which completes in the next frame, this tears
            // down and builds the scene at once, so the new objects' Awake and OnEnable run inside
            // this call; LoadSceneAtEndOfFrame gives the deferred order.
            foreach (var root in roots.Where(r => !r.keep).ToList()) DestroyNow(root);
            Print("[scene] " + name);
            var created = Layout.LoadScene(File.ReadAllText(Path.Combine(ScenesFolder, name + ".json")));
            foreach (var go in created) AddRoot(go);
            foreach (var go in created) if (go.activeInHierarchy) Activate(go);
        }

        // Loads the scene at the end of this frame, as an asynchronous load would.
        public static void LoadSceneAtEndOfFrame(string name) { thePendingScene = name; }

        // The host's OnApplicationPause, sent to every active behaviour.
        public static void Pause(bool paused)
        {
            Print(paused ? "[app] paused" : "[app] resumed");
            foreach (var b in SceneObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.awoken).ToList())
                if (!b.destroyed) Call(b, "OnApplicationPause", paused);
        }

        // Ends everything, kept objects too, so that the host or a test can boot anew.
        public static void Reset()
        {
            foreach (var root in roots.ToList()) DestroyNow(root);
            roots.Clear(); theRoutines.Clear(); theInvokes.Clear(); theDestroyQueue.Clear();
            thePendingScene = null; thePressedCollider = null;
            Time.Reset(); Input.EndFrame(); Input.Release();
            Output.Clear();
            Resetting?.Invoke();
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            theRoutines.Add(r);
            r.Advance();
            return r.handle;
        }

        internal static void StopCoroutines(MonoBehaviour owner) { theRoutines.RemoveAll(r => r.owner == owner); }

        /// <summary>
        /// A method name the behaviour lacks is dropped without a word when due, since Call then
        /// returns false, whereas Unity logs an error.
        /// </summary>
        internal static void Invoke(MonoBehaviour owner, string method, float delay) { theInvokes.Add((owner, method, Time.time + delay)); }

        class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public readonly Coroutine handle = new Coroutine();
            float theScaledDue = -1, theUnscaledDue = -1;
            Coroutine theAwaited;

            public void Tick()
            {
                if (owner.destroyed || !owner.gameObject.activeInHierarchy) { theRoutines.Remove(this); return; }
                if (theScaledDue >= 0 && Time.time < theScaledDue) return;
                if (theUnscaledDue >= 0 && Time.unscaledTime < theUnscaledDue) return;
                if (theAwaited != null && !theAwaited.done) return;
                Advance();
            }

            public void Advance()
            {
                theScaledDue = theUnscaledDue = -1;
                theAwaited = null;
                while (stack.Count > 0)
                {
                    if (!stack.Peek().MoveNext()) { stack.Pop(); continue; }
                    var y = stack.Peek().Current;
                    if (y is WaitForSeconds w) theScaledDue = Time.time + w.seconds;
                    else if (y is WaitForSecondsRealtime wr) theUnscaledDue = Time.unscaledTime + wr.seconds;
                    else if (y is Coroutine c) theAwaited = c;
                    else if (y is IEnumerator nested) { stack.Push(nested); continue; }
                    // Any other yielded value, null or an unknown object alike, resumes on the
                    // next Step after Update, so a wait Unity would end later in the same frame
                    // lasts a whole frame here.
                    return;
                }
                handle.done = true;
                theRoutines.Remove(this);
            }
        }

        #endregion
    }

    public sealed class Coroutine
    {
        internal bool done;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unlike Unity, where WaitForSecondsRealtime derives from CustomYieldInstruction, this is a
    /// plain class that Routine.Advance recognises only by its type.
    /// </summary>
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
}
