// Stand-in for the Unity engine, not Unity itself: objects, components, the transform hierarchy and the scene's object lists.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }
    public enum PrimitiveType { Sphere, Cylinder, Cube, Quad }
    public enum RuntimeInitializeLoadType { BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    /// <summary>
    /// A destroyed object compares equal to null and is false as a bool, as in the engine.
    /// </summary>
    public class Object {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (bool)a || (bool)b ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj) EngineHost.ScheduleDestroy(obj, t); }
        // The stand-in loads no other scene, so every object already survives.
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            GameObject.All.Where(g => findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool selfActive = true;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            All.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            selfActive = value;
            if (activeInHierarchy) foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>()) EngineHost.Awake(behaviour);
        }

        public T AddComponent<T>() where T : Component {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour) EngineHost.Awake(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            List<T> found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive) {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, found, includeInactive);
        }

        public T GetComponentInParent<T>() {
            // Unity's GetComponentInParent skips inactive objects unless told to include them;
            // this stub checks every object up the chain, active or not.
            for (Transform t = transform; t != null; t = t.parent) {
                T component = t.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }

        /// <summary>
        /// A renderer with the default material, and a collider: a sphere for spheres, a box sized
        /// to the mesh for the other shapes.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) {
            GameObject go = new GameObject(type.ToString());
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            Vector3 size = type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) : Vector3.one;
            renderer.localBounds = new Bounds(Vector3.zero, size);
            // Unity gives a cylinder a capsule collider and a quad a mesh collider; this stub
            // gives both a box collider of the mesh's size, so a quad's box has zero depth.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else go.AddComponent<BoxCollider>().size = size;
            return go;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;
    }

    /// <summary>
    /// Local position, rotation and scale, composed through the parents into world space.
    /// </summary>
    public sealed class Transform : Component {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = worldPosition; rotation = worldRotation; }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Unity's Transform.Find also follows slash-separated paths into deeper children; this
        /// stub matches only a direct child whose name equals the whole string.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent != null ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            if (parent != null) point = parent.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public Vector3 position {
            get => parent != null ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent != null ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation {
            get => parent != null ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parent != null ? Vector3.Scale(parent.lossyScale, localScale) : localScale;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
    }
}
