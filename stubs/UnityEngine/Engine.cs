// Plain stand-in of the Unity engine (not the engine): the player loop, script callbacks,
// coroutines, scenes and Instantiate. The host drives it one frame at a time with Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>The host's handle on the stand-in: frames, scene builders and a full reset.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Scene keptScene = new Scene { name = "DontDestroyOnLoad" };
        internal static readonly List<Scene> scenes = new List<Scene>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> loads = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static Scene activeScene, buildScene;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static List<Component> batch;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static Engine() { Reset(); }

        /// <summary>Destroys every object, kept ones included, and starts again from an empty scene.</summary>
        public static void Reset()
        {
            foreach (GameObject g in all) MarkDestroyed(g);
            all.Clear(); destroyQueue.Clear(); loads.Clear(); coroutines.Clear(); scenes.Clear();
            Input.touches.Clear();
            Time.timeScale = 1;
            activeScene = new Scene { name = "Untitled" };
            scenes.Add(activeScene);
        }

        /// <summary>Runs one frame of 1/60 s: Starts, Updates, coroutines, input phases, destroys, scene loads.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            // Every frame lasts exactly 1/60 s of scaled time, so deltaTime is about 0.0167 at
            // timeScale 1 and 0 at timeScale 0; Unity measures the real time each frame took
            // instead.
            Time.deltaTime = Time.timeScale / 60f;
            Time.time += Time.deltaTime;
            Debug.lines.Clear();
            foreach (Component c in LiveComponents())
            {
                if (!c.awoken || c.started || !IsLive(c)) continue;
                c.started = true;
                if (Call(c, "Start") is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            foreach (Component c in LiveComponents())
                if (c.started && IsLive(c)) Call(c, "Update");
            foreach (Coroutine co in coroutines.ToArray())
                if (co.frame != Time.frameCount) Step(co);
            coroutines.RemoveAll(co => co.done);
            Input.AdvancePhases();
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
            foreach (var load in loads.ToArray()) { loads.Remove(load); Load(load.name, load.mode, load.op); }
        }

        internal static IEnumerable<GameObject> ActiveObjects() => all.Where(g => g.activeInHierarchy).ToList();

        static List<Component> LiveComponents() => ActiveObjects().SelectMany(g => g.components).ToList();

        static bool IsLive(Component c) => !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        internal static void Register(GameObject g)
        {
            g.scene = buildScene ?? activeScene;
            all.Add(g);
        }

        internal static GameObject Root(GameObject g) => g.transform.parent == null ? g : Root(g.transform.parent.gameObject);

        /// <summary>Calls a script's method by name, with no argument or the one given; an exception is logged and play goes on.</summary>
        internal static object Call(Component c, string name, object arg = null)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                        .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                methods[(type, name)] = m;
            }
            if (m == null) return null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                return m.Invoke(c, ps.Length == 0 ? null : new[] { arg is string s && ps[0].ParameterType != typeof(string) ? Convert.ChangeType(s, ps[0].ParameterType) : arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Added(Component c)
        {
            if (batch != null) batch.Add(c);
            else if (c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (!(c is Behaviour b) || b.enabled) Call(c, "OnEnable");
        }

        static void Within(Action build)
        {
            var outer = batch;
            batch = new List<Component>();
            try { build(); }
            finally
            {
                var added = batch;
                batch = outer;
                foreach (Component c in added)
                    if (!c.destroyed && c.gameObject.activeInHierarchy) Added(c);
            }
        }

        internal static void Activated(GameObject g)
        {
            if (batch != null) return;
            foreach (Component c in g.components.ToArray()) Wake(c);
            foreach (Transform child in g.transform)
                if (child.gameObject.activeSelf) Activated(child.gameObject);
        }

        internal static void Deactivated(GameObject g)
        {
            coroutines.RemoveAll(co => co.owner.gameObject == g);
            // OnDisable goes to every awoken component here, disabled ones included, whereas Unity
            // sends it only to behaviours that were enabled.
            foreach (Component c in g.components.ToArray())
                if (c.awoken) Call(c, "OnDisable");
            foreach (Transform child in g.transform)
                if (child.gameObject.activeSelf) Deactivated(child.gameObject);
        }

        /// <summary>
        /// No OnDestroy message is sent to the scripts of a destroyed object or to a destroyed
        /// component, unlike Unity, which calls OnDestroy on each of them.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                if (g.destroyed) return;
                if (g.activeInHierarchy) Deactivated(g);
                foreach (Transform child in g.transform) DestroyNow(child.gameObject);
                g.transform.SetParent(null, false);
                MarkDestroyed(g);
                all.Remove(g);
            }
            else if (o is Component c && !c.destroyed)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                coroutines.RemoveAll(co => co.owner == c);
            }
        }

        static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (Component c in g.components) c.destroyed = true;
        }

        /// <summary>Public fields of list, array or string type start empty, as the engine's serializer leaves them.</summary>
        internal static void FillDefaults(Component c)
        {
            // Only public fields are filled here; Unity's serializer also fills private fields
            // marked SerializeField.
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(c) != null || f.IsInitOnly) continue;
                if (f.FieldType == typeof(string)) f.SetValue(c, "");
                else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
        }

        /// <summary>Copies a game object with its children and components into the active scene, active.</summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            Within(() =>
            {
                copy = CopyTree(original, null, map);
                copy.name = original.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                // The clone is always made active, even from an inactive original, whereas Unity's
                // Instantiate keeps the original's active state.
                copy.SetActive(true);
            });
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            if (original.transform is RectTransform) copy.UseRectTransform();
            // Only local position and scale are carried over and the rotation is not, while
            // Unity's Instantiate copies the rotation too.
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.SetParent(parent, false);
            if (parent != null) copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType());
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
                Added(cc);
            }
            foreach (Transform child in original.transform) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>Scripts keep their public fields, engine components all of their state; references inside the copied tree point at the copies.</summary>
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | (engineType || t == typeof(Behaviour) ? BindingFlags.NonPublic : 0);
                // Every public field of a script is copied, whatever its type, while Unity copies
                // only fields it can serialize, and these include private fields marked
                // SerializeField.
                foreach (FieldInfo f in t.GetFields(flags))
                    if (!f.IsInitOnly) f.SetValue(to, MapValue(f.GetValue(from), map));
            }
        }

        static object MapValue(object v, Dictionary<object, object> map)
        {
            if (v is Object o && map.TryGetValue(o, out object mapped)) return mapped;
            if (v is Events.UnityEventBase e) return e.Copy();
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < a.Length; i++) copy.SetValue(MapValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object x in list) copy.Add(MapValue(x, map));
                return copy;
            }
            return v;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, frame = Time.frameCount };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(co => co.owner == owner)) co.done = true;
        }

        static void Step(Coroutine co)
        {
            if (co.done) return;
            if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
            switch (co.wait)
            {
                case WaitForSeconds _ when Time.time < co.resumeAt: return;
                case WWW www when !www.isDone: return;
                case AsyncOperation op when !op.isDone: return;
                case Coroutine inner when !inner.done: return;
            }
            Advance(co);
        }

        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                co.wait = top.Current;
                if (co.wait is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (co.wait is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        static void Load(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (!builders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            var scene = new Scene { name = name };
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in all.Where(g => g.transform.parent == null && g.scene != keptScene).ToList()) DestroyNow(g);
                scenes.RemoveAll(s => s != keptScene);
                activeScene = scene;
            }
            scenes.Add(scene);
            Within(() =>
            {
                buildScene = scene;
                try { build(); }
                finally { buildScene = null; }
            });
            op.progress = 1;
            op.isDone = true;
        }
    }
}
