// Stand-in for the Unity engine, not Unity itself: colliders, rigidbodies and ray casts; it simulates no forces.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum QueryTriggerInteraction { Ignore, Collide }
    [System.Flags] public enum RigidbodyConstraints { None = 0, FreezeRotationX = 16, FreezeRotationZ = 64 }
    public enum CollisionDetectionMode { Discrete, ContinuousDynamic }
    public enum RigidbodyInterpolation { None, Interpolate }

    public struct RaycastHit {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public abstract class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }
        /// <summary>
        /// Distance along a normalised ray to the first hit; a ray that starts inside never hits.
        /// </summary>
        internal abstract bool Intersect(Vector3 origin, Vector3 direction, out float distance);
    }

    public sealed class BoxCollider : Collider {
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance) {
            Vector3 o = transform.InverseTransformPoint(origin), d = transform.InverseTransformPoint(origin + direction) - o;
            o -= center;
            float near = 0f, far = float.MaxValue;
            bool inside = true;
            distance = 0f;
            for (int i = 0; i < 3; i++) {
                float half = Mathf.Abs(size[i]) * 0.5f;
                inside &= Mathf.Abs(o[i]) <= half;
                if (Mathf.Abs(d[i]) < 1e-9f) { if (Mathf.Abs(o[i]) > half) return false; continue; }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return !inside;
        }
    }

    public sealed class SphereCollider : Collider {
        public float radius { get; set; } = 0.5f;

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance) {
            Vector3 scale = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            Vector3 offset = origin - transform.TransformPoint(center);
            float b = Vector3.Dot(offset, direction), c = offset.sqrMagnitude - r * r, discriminant = b * b - c;
            distance = -b - Mathf.Sqrt(Mathf.Max(0f, discriminant));
            return c > 0f && discriminant >= 0f && distance >= 0f;
        }
    }

    public sealed class Rigidbody : Component {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// Unity's MovePosition moves a kinematic body during the next physics step; this stub sets
        /// the transform at once.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    /// <summary>
    /// Casts against the enabled colliders of active objects. Layers are not modelled, so every
    /// mask takes every collider.
    /// </summary>
    public static class Physics {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            Vector3 ray = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
                if (!collider.enabled || (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                if (collider.Intersect(origin, ray, out float distance) && distance <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + ray * distance, distance = distance, collider = collider });
            }
            return hits.ToArray();
        }
    }
}
