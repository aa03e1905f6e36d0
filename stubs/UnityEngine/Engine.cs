// Stand-in for the Unity engine (not Unity's code): the frame loop and lifecycle messages, coroutines,
// time, input, screen, cursor, debug output, scenes, layers and attributes. The host (example/ or a
// test) builds the scene, feeds input and calls Engine.Step once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> pendingDestroys = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static double fixedTime;
        /// <summary>While above zero nothing wakes; the host raises it while it builds a scene.</summary>
        public static int loading;
        /// <summary>Exceptions thrown by the game's messages and coroutines, logged as Unity logs them.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        public static void Reset()
        {
            objects.Clear(); pendingDestroys.Clear(); coroutines.Clear(); exceptions.Clear();
            loading = 0; fixedTime = 0;
            Time.Reset(); Input.Reset(); Physics.Reset();
            SceneManagement.SceneManager.LoadScene("");
        }

        public static void BeginLoad() => loading++;

        public static void EndLoad()
        {
            loading--;
            foreach (GameObject g in objects.Where(g => g.transform.parent == null).ToList()) Wake(g);
        }

        internal static void Wake(GameObject g)
        {
            if (loading > 0 || !g.activeInHierarchy) return;
            foreach (MonoBehaviour b in Behaviours(g).ToList())
                if (!b.awoken && !b.destroyed) { b.awoken = true; Call(b, "Awake"); }
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject g)
        {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) yield return b;
            foreach (Transform child in g.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    foreach (MonoBehaviour b in Behaviours(child.gameObject)) yield return b;
        }

        static List<MonoBehaviour> Running() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        /// <summary>Calls a message found by name on the most derived type that declares it, whatever its access.</summary>
        public static bool Call(MonoBehaviour target, string name, params object[] args)
        {
            var key = (target.GetType(), name, args.Length);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = key.Item1; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            if (method == null) return false;
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            return true;
        }

        internal static void Report(Exception e)
        {
            exceptions.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>One frame: Start, FixedUpdate and physics, Update, coroutines, LateUpdate, destroys.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (MonoBehaviour b in Running())
                if (!b.started && Live(b)) { b.started = true; Call(b, "Start"); }
            for (fixedTime += deltaTime; fixedTime >= Time.fixedDeltaTime - 1e-5; fixedTime -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour b in Running()) if (b.started && Live(b)) Call(b, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.deltaTime = deltaTime;
            }
            foreach (MonoBehaviour b in Running()) if (b.started && Live(b)) Call(b, "Update");
            foreach (Animator a in Object.FindObjectsOfType<Animator>()) a.Tick();
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (!c.done && Time.frameCount >= c.resumeFrame && (c.ready == null || c.ready())) c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour b in Running()) if (b.started && Live(b)) Call(b, "LateUpdate");
            DestroyPending();
            Input.EndFrame();
        }

        static void DestroyPending()
        {
            foreach (Object o in pendingDestroys.ToList()) DestroyNow(o);
            pendingDestroys.Clear();
        }

        internal static void DestroyNow(Object o)
        {
            // Destroying a Transform here falls through to destroying its whole GameObject; Unity
            // refuses to destroy a Transform and logs an error instead.
            if (o is Component c && !(o is Transform)) { c.destroyed = true; c.gameObject.components.Remove(c); }
            else if ((o as GameObject ?? (o as Component)?.gameObject) is GameObject g && !g.destroyed)
            {
                g.transform.parentTransform?.children.Remove(g.transform);
                MarkDestroyed(g);
            }
        }

        static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            objects.Remove(g);
            foreach (Component c in g.components) c.destroyed = true;
            foreach (Transform child in g.transform.children) MarkDestroyed(child.gameObject);
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            c.Advance();
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int resumeFrame;
        internal Func<bool> ready;

        internal void Advance()
        {
            try { done = !routine.MoveNext(); }
            catch (Exception e) { done = true; Engine.Report(e); }
            if (done) return;
            resumeFrame = Time.frameCount + 1;
            switch (routine.Current)
            {
                case WaitForSeconds w: float at = Time.time + w.seconds; ready = () => Time.time >= at; break;
                case WaitForSecondsRealtime w: float realAt = Time.unscaledTime + w.seconds; ready = () => Time.unscaledTime >= realAt; break;
                case Coroutine inner: ready = () => inner.done; break;
                default: ready = null; break;
            }
        }
    }

    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public class WaitForSecondsRealtime { internal float seconds; public WaitForSecondsRealtime(float seconds) => this.seconds = seconds; }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This value is fixed at 0.02 and is read-only here; Unity's default is also 0.02, but
        /// Unity lets it be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; private set; }

        /// <summary>
        /// There is no time scale here, so the scaled and unscaled clocks always advance by the
        /// same amount; in Unity, Time.timeScale can slow or stop time and deltaTime.
        /// </summary>
        internal static void Advance(float dt) { deltaTime = unscaledDeltaTime = dt; time += dt; unscaledTime += dt; frameCount++; }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0; frameCount = 0; }
    }

    public enum KeyCode
    {
        None, Space, Escape, Return, LeftShift, LeftControl, LeftAlt, Mouse0, Mouse1, Mouse2,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    /// <summary>Fed by the host: keys held, pressed and released this frame, mouse and axes.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;

        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); axes.Clear(); mousePosition = Vector3.zero; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKeyDown => down.Count > 0;
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        static KeyCode[] Button(string name)
        {
            switch (name)
            {
                case "Jump": return new[] { KeyCode.Space };
                case "Fire1": return new[] { KeyCode.Mouse0, KeyCode.LeftControl };
                case "Fire2": return new[] { KeyCode.Mouse1, KeyCode.LeftAlt };
                default: throw new ArgumentException("Input Button " + name + " is not setup.");
            }
        }

        public static bool GetButton(string name) => Button(name).Any(GetKey);
        public static bool GetButtonDown(string name) => Button(name).Any(GetKeyDown);
        public static bool GetButtonUp(string name) => Button(name).Any(GetKeyUp);

        public static float GetAxis(string name)
        {
            switch (name)
            {
                // Gives a raw -1, 0 or 1 from the WASD keys at once; Unity's default Horizontal
                // and Vertical axes also read the arrow keys and ease toward that value rather
                // than jumping to it.
                case "Horizontal": return (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0);
                case "Vertical": return (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0);
                default: return axes.TryGetValue(name, out float v) ? v : 0;
            }
        }

        public static float GetAxisRaw(string name) => GetAxis(name);
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed sizes that the host may overwrite; Unity reports the actual window size
        /// through read-only properties.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class Debug
    {
        /// <summary>Where the log goes; the console unless the host points it elsewhere.</summary>
        public static Action<string> output = Console.WriteLine;
        public static void Log(object message) => output(message?.ToString());
        public static void LogError(object message) => output("Error: " + message);
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "UI", 5 } };
        public static void DefineLayer(int layer, string layerName) => layers[layerName] = layer;
        public static int NameToLayer(string layerName) => layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class ExecuteAlways : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        /// <summary>
        /// Only the active scene's name is kept, so loading a scene here never destroys or creates
        /// objects, unlike Unity, which unloads the old scene's objects.
        /// </summary>
        static string active = "";
        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>Makes that scene the active one; the host builds and clears scenes.</summary>
        public static void LoadScene(string sceneName) => active = sceneName;
    }
}
