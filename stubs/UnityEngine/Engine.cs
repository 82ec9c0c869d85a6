// NOT part of Unity's API: the small host-facing engine of this stand-in. It runs frames on simulated time,
// calls MonoBehaviour messages as Unity does, runs coroutines and invokes, clones object trees (Instantiate),
// destroys at end of frame and loads scenes through builders that the host registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static int loading;
        static string pendingScene;
        static AsyncOperation pendingOp;

        /// <summary>Simulated seconds per frame.</summary>
        const float frameTime = 1f / 60f;
        /// <summary>Exceptions thrown by game code inside engine calls, logged and kept as Unity would log them.</summary>
        public static readonly List<Exception> errors = new List<Exception>();
        /// <summary>Called at the end of each frame (audio rendering, cameras).</summary>
        public static event Action endOfFrame;
        /// <summary>Called each fixed step after FixedUpdate (physics).</summary>
        public static event Action fixedStep;
        public static string loadedScene { get; private set; }

        internal class InvokeEntry { public MonoBehaviour owner; public string method; public float time; }

        // ---- host API ----
        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

        /// <summary>Loads a registered scene now, as the player would at start.</summary>
        public static void LoadScene(string name)
        {
            foreach (var root in roots.ToArray()) if (!root.dontDestroy) DestroyNow(root);
            Action builder;
            if (!scenes.TryGetValue(name, out builder)) throw new ArgumentException("No scene registered as " + name);
            loadedScene = name;
            Build(builder);
            int index = scenes.Keys.ToList().IndexOf(name);
            // The level index passed to OnLevelWasLoaded is the scene's position in registration
            // order. Unity passes the scene's build index instead.
            foreach (var mb in LiveBehaviours()) Message(mb, "OnLevelWasLoaded", index);
        }

        /// <summary>Builds objects without waking them, then wakes every active one as a scene load does.</summary>
        public static void Build(Action builder)
        {
            loading++;
            try { builder(); }
            finally { loading--; }
            foreach (var root in roots.ToArray()) Refresh(root);
        }

        /// <summary>Makes an object a prefab: never active in the scene, kept across loads, copied by Instantiate.</summary>
        public static T Prefab<T>(T obj) where T : Object
        {
            var go = obj as GameObject ?? (obj as Component).gameObject;
            go.asset = true;
            roots.Remove(go);
            return obj;
        }

        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        public static void Run(float seconds) { Step(Math.Max(1, (int)Math.Round(seconds / frameTime))); }
        public static void RunUntil(Func<bool> done, float maxSeconds)
        {
            float end = Time.realtimeSinceStartup + maxSeconds;
            while (!done() && Time.realtimeSinceStartup < end) Frame();
        }

        /// <summary>Ends the run as quitting the player does: OnApplicationQuit, then PlayerPrefs are written.</summary>
        public static void Quit()
        {
            foreach (var mb in LiveBehaviours()) Message(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>The app goes to the background (paused) or comes back: OnApplicationPause to every live behaviour.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var mb in LiveBehaviours()) Message(mb, "OnApplicationPause", paused);
        }

        /// <summary>Throws everything away and puts the given assemblies' static fields back as they were at the first call, as a fresh start of the process would.</summary>
        public static void Reset(params Assembly[] assemblies)
        {
            foreach (var root in roots.ToArray()) DestroyNow(root);
            roots.Clear(); components.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            errors.Clear(); endOfFrame = null; fixedStep = null; pendingScene = null; loadedScene = null;
            Time.Reset(); Input.Reset(); PlayerPrefs.Reload(); Application.openedUrls.Clear(); Physics2D.Unhook(); Microphone.Reset();
            if (initialStatics == null)
                initialStatics = assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition)
                    .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
            foreach (var pair in initialStatics)
            {
                var v = pair.Value;
                if (v is ICollection && v.GetType().GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(v.GetType());
                pair.Key.SetValue(null, v);
            }
        }
        static Dictionary<FieldInfo, object> initialStatics;

        public static IEnumerable<GameObject> AllGameObjects()
        {
            return roots.ToArray().SelectMany(r => Tree(r.transform)).Select(t => t.gameObject);
        }

        // ---- frames ----
        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            return components.OfType<MonoBehaviour>().Where(m => m.live && !m.destroyed).ToList();
        }

        static void Frame()
        {
            Time.Advance(frameTime);
            Input.BeginFrame();
            if (pendingScene != null)
            {
                // An async load finishes in one go at the start of the next frame, and its
                // operation becomes done at that moment. Unity loads asynchronously across several
                // frames and reports progress in between.
                var name = pendingScene; var op = pendingOp; pendingScene = null;
                LoadScene(name);
                op.isDone = true;
            }
            foreach (var mb in LiveBehaviours())
                if (!mb.started && mb.live)
                {
                    mb.started = true;
                    var e = Message(mb, "Start") as IEnumerator;
                    if (e != null) StartCoroutine(mb, e, "Start");
                }
            // Each frame runs FixedUpdate and the fixedStep physics hook exactly once, before
            // Update. In Unity, FixedUpdate runs on its own fixed timestep, so a frame can run it
            // zero, one or several times.
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.live) Message(mb, "FixedUpdate");
            if (fixedStep != null) fixedStep();
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.live) Message(mb, "Update");
            RunCoroutines();
            RunInvokes();
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.live) Message(mb, "LateUpdate");
            if (endOfFrame != null) endOfFrame();
            foreach (var d in destroyQueue.ToArray())
                if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            string key = type.FullName + ":" + name;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && !x.IsGenericMethodDefinition).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methodCache[key] = m;
            return m;
        }

        /// <summary>Calls a message by name as Unity does; an exception is logged, not thrown.</summary>
        public static object Message(MonoBehaviour target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            int n = m.GetParameters().Length;
            try { return m.Invoke(target, n == 0 ? null : args.Length >= n ? args.Take(n).ToArray() : null); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            catch (TargetParameterCountException) { }
            return null;
        }

        internal static void Report(Exception e)
        {
            errors.Add(e);
            Debug.LogException(e);
        }

        // ---- lifecycle ----
        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            components.Add(c);
            return c;
        }

        internal static IEnumerable<Transform> Tree(Transform t)
        {
            yield return t;
            foreach (var child in t.children.ToArray())
                foreach (var d in Tree(child)) yield return d;
        }

        /// <summary>Brings each behaviour under go in step with its object's active state: Awake, OnEnable, OnDisable.</summary>
        internal static void Refresh(GameObject go)
        {
            if (loading > 0 || go.destroyed) return;
            foreach (var t in Tree(go.transform).ToList())
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (!(c is MonoBehaviour)) { if (t.gameObject.activeInHierarchy && !c.woken) { c.woken = true; c.OnEngineAwake(); } continue; }
                    var mb = (MonoBehaviour)c;
                    if (t.gameObject.activeInHierarchy && !mb.awoken) { mb.awoken = true; Message(mb, "Awake"); }
                    bool live = t.gameObject.activeInHierarchy && mb.enabled && mb.awoken && !mb.destroyed;
                    if (live && !mb.live) { mb.live = true; Message(mb, "OnEnable"); }
                    else if (!live && mb.live) { mb.live = false; Message(mb, "OnDisable"); }
                    if (!t.gameObject.activeInHierarchy) coroutines.RemoveAll(co => co.owner == mb && (co.done = true));
                }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            var comp = obj as Component;
            if (comp is Transform) { go = comp.gameObject; comp = null; }
            if (go != null)
            {
                var tree = Tree(go.transform).ToList();
                foreach (var t in tree)
                    foreach (var c in t.gameObject.components.ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                foreach (var t in tree) { t.gameObject.destroyed = true; components.Remove(t); t.destroyed = true; }
            }
            else if (comp != null)
            {
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform || c.destroyed) return;
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.live) { mb.live = false; Message(mb, "OnDisable"); }
                if (mb.awoken) Message(mb, "OnDestroy");
                coroutines.RemoveAll(co => co.owner == mb && (co.done = true));
                invokes.RemoveAll(i => i.owner == mb);
            }
            c.OnEngineDestroy();
            c.destroyed = true;
            components.Remove(c);
        }

        // ---- coroutines and invokes ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); Finish(co); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.waitFor = y;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds) co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
                return;
            }
        }

        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static bool Ready(Coroutine co)
        {
            var w = co.waitFor;
            if (w is WaitForSeconds) return Time.time >= co.resumeTime;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            // Any other yielded value, such as null, resumes on the next frame after Update. Unity
            // resumes WaitForEndOfFrame at the end of the same frame and WaitForFixedUpdate after
            // the physics step.
            return Time.frameCount > co.yieldFrame;
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && Ready(co)) Advance(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && match(c)).ToList()) Finish(co);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay });
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.time > Time.time || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (i.owner && i.owner.gameObject.activeInHierarchy) Message(i.owner, i.method);
            }
        }

        internal static void Message(MonoBehaviour target, string name, object value)
        {
            if (value == null) Message(target, name, new object[0]); else Message(target, name, new[] { value });
        }

        // ---- scenes ----
        internal static AsyncOperation LoadLevelAsync(string name)
        {
            pendingScene = name;
            pendingOp = new AsyncOperation();
            return pendingOp;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                copy.NewId();
                // Instantiating an object that is neither a GameObject nor a Component copies
                // every instance field not marked NonSerialized, including private and readonly
                // ones. Unity copies only serialized fields, so the others keep their defaults
                // there.
                CopyFields(original, copy, new Dictionary<Object, Object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root;
            loading++;
            try
            {
                root = CloneTree(go, null, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, false);
                root.name = go.name + "(Clone)";
                root.transform.position = position ?? go.transform.position;
                root.transform.rotation = rotation ?? go.transform.rotation;
                root.transform.localScale = go.transform.localScale;
            }
            finally { loading--; }
            Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.activeSelfFlag = src.activeSelfFlag;
            copy.tag = src.tag; copy.layer = src.layer;
            map[src] = copy;
            map[src.transform] = copy.transform;
            if (parent != null) { roots.Remove(copy); parent.children.Add(copy.transform); copy.transform.parentInternal = parent; }
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = Attach(copy, c.GetType());
            foreach (var child in src.transform.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type type, bool all)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Engine).Assembly;
                if (engine && (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized && !engine) continue;
                    if (all || engine || (f.IsPublic && !f.IsInitOnly) || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
            }
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all)
        {
            bool engine = src.GetType().Assembly == typeof(Engine).Assembly;
            foreach (var f in Fields(src.GetType(), all))
            {
                if (f.DeclaringType == typeof(Transform) && (f.Name == "children" || f.Name.StartsWith("<parent") || f.Name == "parentT")) continue;
                object v;
                if (CloneValue(f.GetValue(src), map, engine || all, out v)) f.SetValue(dst, v);
            }
        }

        static bool CloneValue(object v, Dictionary<Object, Object> map, bool shallowOk, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
            var o = v as Object;
            if (o != null) { Object c; if (map.TryGetValue(o, out c)) result = c; return true; }
            // A UnityEvent field comes out as a fresh, empty event. Unity copies the event's
            // persistent listeners to the clone.
            if (v is UnityEventBase) { result = Activator.CreateInstance(v.GetType()); return true; }
            var type = v.GetType();
            if (type.IsArray)
            {
                var a = (Array)v;
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e; if (CloneValue(a.GetValue(i), map, shallowOk, out e)) copy.SetValue(e, i); }
                result = copy; return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) { object e; CloneValue(item, map, shallowOk, out e); list.Add(e); }
                result = list; return true;
            }
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))
            {
                if (type.Assembly == typeof(Engine).Assembly && type.IsValueType) return true;
                var copy = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object e;
                    if (CloneValue(f.GetValue(v), map, shallowOk, out e)) f.SetValue(copy, e);
                }
                result = copy; return true;
            }
            return shallowOk;
        }
    }
}
