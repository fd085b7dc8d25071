/*
 * Holds a rigidbody at a fixed height above the surface found by a downward raycast, and keeps its
 * physics settings heavy, damped and upright. Awake caches the body and the object's own
 * colliders. FixedUpdate then reapplies the body settings and corrects height and velocity through
 * MovePosition, while LateUpdate repeats the height correction by writing the position directly.
 * Large height errors snap at once, medium ones ease toward the target, and small ones are left
 * alone. Reflection helpers reach damping and velocity under either of two member names.
 */
using System;
using System.Reflection;

using UnityEngine;

/// <summary>
/// Keeps the driven rigidbody on the actual terrain after the wheels/input code has moved it.
/// </summary>
public sealed class SunstoneTankGroundClampV330 : MonoBehaviour
{
    /// <summary>
    /// Height of the pivot above the ground hit point that the clamp aims for.
    /// </summary>
    public float groundOffset = 0.24f;
    public float rayHeight = 18f;
    public float rayDistance = 42f;
    /// <summary>
    /// Errors no larger than softHoverLimit are not corrected; errors above hardHoverLimit, or
    /// below -0.35, snap straight to the target.
    /// </summary>
    public float softHoverLimit = 0.16f;
    public float hardHoverLimit = 0.55f;
    public float snapSpeed = 46f;
    public float maxVerticalVelocity = 0.6f;

    Rigidbody body;
    Collider[] ownColliders;

    void Awake()
    {
        body = GetComponent<Rigidbody>();
        // Inactive children are included, so the ground search skips every collider present here
        // at Awake time.
        ownColliders = GetComponentsInChildren<Collider>(true);
        StabilizeBody();
    }

    void FixedUpdate()
    {
        StabilizeBody();
        LockToGround(Time.fixedDeltaTime, true);
    }

    void LateUpdate()
    {
        LockToGround(Time.deltaTime, false);
    }

    void StabilizeBody()
    {
        if (body == null) body = GetComponent<Rigidbody>();
        if (body == null) return;

        body.useGravity = true;
        // Mass is only raised to at least 26000, never lowered; the damping minimums below work
        // the same way.
        body.mass = Mathf.Max(body.mass, 26000.0f);
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        // The OR keeps any constraints already set while adding the X and Z rotation freezes.
        body.constraints = body.constraints | (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ);
        // Clamps into [0.35, 0.9]; for example, a value of 7 becomes 0.9.
        body.maxAngularVelocity = Mathf.Min(Mathf.Max(body.maxAngularVelocity, 0.35f), 0.9f);
        SetFloat(body, "linearDamping", "drag", 7.8f);
        SetFloat(body, "angularDamping", "angularDrag", 16.0f);
    }

    void LockToGround(float dt, bool physicsStep)
    {
        RaycastHit groundHit;
        if (!TryFindGround(out groundHit)) return;

        float targetY = groundHit.point.y + groundOffset;
        float heightError = transform.position.y - targetY;

        // With a hit at y=10 and groundOffset 0.24, the target is 10.24. A pivot at 10.9 (error
        // 0.66) snaps, one at 10.5 (0.26) eases, and one at 10.3 (0.06) stays.
        if (heightError > hardHoverLimit || heightError < -0.35f)
        {
            SetPosition(new Vector3(transform.position.x, targetY, transform.position.z), physicsStep);
        }
        else if (Mathf.Abs(heightError) > softHoverLimit)
        {
            Vector3 p = transform.position;
            // The step is dt*snapSpeed, such as 0.02*46 = 0.92. Because dt is floored at 0.01, a
            // zero dt still moves 0.46.
            p.y = Mathf.MoveTowards(p.y, targetY, Mathf.Max(0.01f, dt) * snapSpeed);
            SetPosition(p, physicsStep);
        }

        // Velocity is only adjusted when ground was found, since a miss returns earlier.
        if (body == null) return;
        Vector3 velocity = GetBodyVelocity(body);
        if (velocity.y > maxVerticalVelocity) velocity.y = maxVerticalVelocity;
        // Above 0.056 over the target (0.35 of softHoverLimit), all upward velocity is removed.
        if (heightError > softHoverLimit * 0.35f && velocity.y > 0.0f) velocity.y = 0.0f;
        SetBodyVelocity(body, velocity);
        // Only yaw spin survives, clamped to ±0.65; pitch and roll spin are zeroed.
        body.angularVelocity = new Vector3(0.0f, Mathf.Clamp(body.angularVelocity.y, -0.65f, 0.65f), 0.0f);
    }

    void SetPosition(Vector3 position, bool physicsStep)
    {
        transform.position = position;
        if (body != null)
        {
            if (physicsStep) body.MovePosition(position);
            else body.position = position;
        }
    }

    bool TryFindGround(out RaycastHit best)
    {
        // With the defaults, the ray covers 18 above to 42 below the pivot, hits all layers and
        // ignores triggers.
        RaycastHit[] hits = Physics.RaycastAll(transform.position + Vector3.up * rayHeight, Vector3.down, rayHeight + rayDistance, ~0, QueryTriggerInteraction.Ignore);
        // RaycastAll returns hits in no particular order, so they are sorted by their distance from
        // the pivot's height before choosing the ground; a bridge or roof overhead is not taken.
        Array.Sort(hits, delegate(RaycastHit a, RaycastHit b) { return Mathf.Abs(a.distance - rayHeight).CompareTo(Mathf.Abs(b.distance - rayHeight)); });

        // The first sorted hit that is a solid collider not owned by this object wins.
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            if (hit.collider == null) continue;
            if (hit.collider.isTrigger) continue;
            if (IsOwnCollider(hit.collider)) continue;
            best = hit;
            return true;
        }

        best = default(RaycastHit);
        return false;
    }

    bool IsOwnCollider(Collider candidate)
    {
        if (candidate == null || ownColliders == null) return false;
        for (int i = 0; i < ownColliders.Length; i++)
        {
            if (ownColliders[i] == candidate) return true;
        }
        return false;
    }

    static void SetFloat(Rigidbody rb, string modernName, string legacyName, float minimum)
    {
        // Writes the larger of the modern value and the minimum. When the modern member is absent,
        // its value is read from the legacy member, or 0. Each write is skipped for a member that
        // doesn't exist.
        SetFloatMember(rb, modernName, Mathf.Max(GetFloatMember(rb, modernName, GetFloatMember(rb, legacyName, 0.0f)), minimum));
        SetFloatMember(rb, legacyName, Mathf.Max(GetFloatMember(rb, legacyName, 0.0f), minimum));
    }

    static float GetFloatMember(object target, string name, float fallback)
    {
        Type type = target.GetType();
        // Checks the public instance property first, then the public field. A member missing or
        // not typed float yields the fallback.
        PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
        if (property != null && property.CanRead && property.PropertyType == typeof(float))
            return Convert.ToSingle(property.GetValue(target, null));

        FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(float))
            return Convert.ToSingle(field.GetValue(target));

        return fallback;
    }

    static void SetFloatMember(object target, string name, float value)
    {
        Type type = target.GetType();
        PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
        if (property != null && property.CanWrite && property.PropertyType == typeof(float))
        {
            property.SetValue(target, value, null);
            return;
        }

        FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
        if (field != null && field.FieldType == typeof(float))
            field.SetValue(target, value);
    }

    static Vector3 GetBodyVelocity(Rigidbody rb)
    {
        // Uses linearVelocity when the Rigidbody type exposes it, otherwise velocity.
        PropertyInfo property = rb.GetType().GetProperty("linearVelocity", BindingFlags.Instance | BindingFlags.Public);
        if (property != null && property.CanRead && property.PropertyType == typeof(Vector3))
            return (Vector3)property.GetValue(rb, null);
        return rb.velocity;
    }

    static void SetBodyVelocity(Rigidbody rb, Vector3 value)
    {
        PropertyInfo property = rb.GetType().GetProperty("linearVelocity", BindingFlags.Instance | BindingFlags.Public);
        if (property != null && property.CanWrite && property.PropertyType == typeof(Vector3)) property.SetValue(rb, value, null);
        else rb.velocity = value;
    }
}
