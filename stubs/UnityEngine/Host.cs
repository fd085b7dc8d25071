// Stand-in for the Unity engine, not Unity itself: time, input, player prefs, and EngineHost, which plays the host's part.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
    public enum KeyCode { None, A, D, F, S, W, Mouse0 }

    public static class Time {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 and read-only in this stub; in Unity fixedDeltaTime defaults to 0.02 but
        /// can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
        internal static float fixedTime;
    }

    public static class Input {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key) || pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    /// <summary>
    /// Kept in memory for the life of the process.
    /// </summary>
    public static class PlayerPrefs {
        static readonly Dictionary<string, int> Ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue) => Ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Ints[key] = value;
        public static void DeleteAll() => Ints.Clear();
    }

    /// <summary>
    /// Plays the host's part: runs the load hooks, sends the engine's messages to the scripts frame by
    /// frame, presses keys and destroys what is due.
    /// </summary>
    public static class EngineHost {
        static readonly List<(Object target, float due)> Doomed = new List<(Object, float)>();
        static readonly Dictionary<(System.Type, string), MethodInfo> Messages = new Dictionary<(System.Type, string), MethodInfo>();

        /// <summary>
        /// Runs every marked static method on each call, whatever load type the attribute names.
        /// Unity runs them once, at the stage the attribute sets, so calling Boot twice here runs
        /// each hook twice.
        /// </summary>
        public static void Boot(Assembly assembly) {
            foreach (MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) Invoke(method, null);
        }

        /// <summary>
        /// One frame: Start for new scripts, the fixed steps that are due, Update, LateUpdate,
        /// OnPreCull on each enabled camera's scripts, then the destroys that are due.
        /// </summary>
        public static void Frame(float deltaTime = 0.02f) {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            foreach (MonoBehaviour behaviour in Running()) if (!behaviour.started) { behaviour.started = true; Send(behaviour, "Start"); }
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-4f) {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Time.deltaTime = deltaTime;
            }
            Broadcast("Update");
            Broadcast("LateUpdate");
            foreach (Camera camera in Object.FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(c => c.enabled))
                foreach (MonoBehaviour behaviour in camera.gameObject.components.OfType<MonoBehaviour>().ToArray()) if (behaviour.enabled) Send(behaviour, "OnPreCull");
            foreach ((Object target, float due) in Doomed.Where(d => d.due <= Time.time + 1e-4f).ToArray()) {
                Doomed.Remove((target, due));
                DestroyNow(target);
            }
            Input.pressed.Clear();
        }

        public static void Play(float seconds, float deltaTime = 0.02f) {
            for (int i = Mathf.RoundToInt(seconds / deltaTime); i > 0; i--) Frame(deltaTime);
        }

        /// <summary>
        /// The key is down for the next frame only.
        /// </summary>
        public static void Press(KeyCode key) => Input.pressed.Add(key);

        public static void Hold(KeyCode key, bool down) { if (down) Input.held.Add(key); else Input.held.Remove(key); }

        /// <summary>
        /// Destroys every object, then sets time, input, player prefs and quality settings back to
        /// their start.
        /// </summary>
        public static void Reset() {
            foreach (GameObject go in GameObject.All.ToArray()) DestroyNow(go);
            Doomed.Clear();
            Input.held.Clear(); Input.pressed.Clear();
            Time.time = Time.unscaledTime = Time.deltaTime = Time.fixedTime = 0f;
            PlayerPrefs.DeleteAll();
            QualitySettings.Reset();
        }

        internal static void ScheduleDestroy(Object target, float delay) => Doomed.Add((target, Time.time + delay));

        internal static void Awake(MonoBehaviour behaviour) {
            if (behaviour.awoken) return;
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        static void DestroyNow(Object target) {
            if (!target) return;
            if (target is GameObject go) {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component component in go.components.ToArray()) DestroyNow(component);
                go.transform.SetParent(null, false);
                GameObject.All.Remove(go);
            } else if (target is Component component) {
                if (component is Transform) return;
                if (component is MonoBehaviour behaviour && behaviour.awoken) Send(behaviour, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            target.destroyed = true;
        }

        static IEnumerable<MonoBehaviour> Running() =>
            Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(b => b.awoken && b.enabled);

        static void Broadcast(string message) {
            foreach (MonoBehaviour behaviour in Running().Where(b => b.started).ToArray())
                if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy) Send(behaviour, message);
        }

        static void Send(MonoBehaviour behaviour, string message) {
            System.Type type = behaviour.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method)) {
                for (System.Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            if (method != null) Invoke(method, behaviour);
        }

        static void Invoke(MethodInfo method, object target) {
            // An exception thrown from a script's message is rethrown here and stops the whole
            // frame. Unity instead logs such exceptions and goes on with the other scripts.
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }
}
