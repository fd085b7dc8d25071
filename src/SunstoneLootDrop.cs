/*
 * Drops pickups where a DamageableTarget stands. SpawnFromTarget decides whether anything drops,
 * then spawns one item and sometimes a second, each of a randomly chosen kind. Spawn snaps each
 * item to the ground with a raycast, gives its root a trigger collider, a kinematic rigidbody and
 * a SunstoneLootPickup holding the kind, and builds child meshes from primitives with their own
 * colliders removed. Every child gets a newly made material, and the root and those materials
 * share one 22 second destruction timer.
 */
using UnityEngine;

public static class SunstoneLootDrop
{
    public static bool SuppressVisualDrops;

    public static void SpawnFromTarget(DamageableTarget target, GameObject source)
    {
        // Random.value lies in [0, 1], so an item drops only on rolls of 0.78 or less, about 78%
        // of calls.
        if (SuppressVisualDrops || target == null || Random.value > 0.78f)
        {
            return;
        }

        // The first item scatters up to 0.35 units from this point and the optional second up to
        // 0.65, so a second item tends to land farther out; Grounded then fixes each height.
        Vector3 origin = target.transform.position;
        Spawn(PickKind(), origin + Random.insideUnitSphere.WithY(0f) * 0.35f);
        // This roll is independent of the first, so about 0.78 × 0.28 ≈ 22% of calls give two
        // items; each item picks its own kind, so both may match.
        if (Random.value < 0.28f)
        {
            Spawn(PickKind(), origin + Random.insideUnitSphere.WithY(0f) * 0.65f);
        }
    }

    /// <summary>
    /// Cumulative thresholds give Health 24%, Armor 19%, Ammo 25%, Grenade 18% and Weapon 14%. A
    /// roll of 0.5 fails the 0.24 and 0.43 tests and passes 0.68, so it returns Ammo; moving one
    /// threshold shifts share between the two kinds beside it.
    /// </summary>
    private static SunstoneLootKind PickKind()
    {
        float roll = Random.value;
        if (roll < 0.24f)
        {
            return SunstoneLootKind.Health;
        }
        if (roll < 0.43f)
        {
            return SunstoneLootKind.Armor;
        }
        if (roll < 0.68f)
        {
            return SunstoneLootKind.Ammo;
        }
        if (roll < 0.86f)
        {
            return SunstoneLootKind.Grenade;
        }
        return SunstoneLootKind.Weapon;
    }

    /// <summary>
    /// The cleanup loop at the end must stay after BuildVisual, because the renderers it collects
    /// are the children BuildVisual creates.
    /// </summary>
    private static void Spawn(SunstoneLootKind kind, Vector3 position)
    {
        GameObject loot = new GameObject("Loot " + kind);
        loot.transform.position = Grounded(position, kind);
        loot.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), kind == SunstoneLootKind.Weapon ? 8f : 0f);
        Collider collider = AddPickupCollider(loot, kind);
        collider.isTrigger = true;
        // Unity reports trigger contacts only when a rigidbody is involved; kinematic and without
        // gravity, it keeps the item where Grounded put it.
        Rigidbody body = loot.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        SunstoneLootPickup pickup = loot.AddComponent<SunstoneLootPickup>();
        pickup.kind = kind;
        BuildVisual(kind, loot.transform);
        // Uncollected loot is removed after 22 s, and the materials built for it with it.
        Object.Destroy(loot, 22f);
        // MaterialFor and AccentMaterial build a fresh material on every call, so no other loot
        // shares these and destroying them leaves other items untouched.
        foreach (Renderer part in loot.GetComponentsInChildren<Renderer>())
        {
            Object.Destroy(part.sharedMaterial, 22f);
        }
    }

    private static Collider AddPickupCollider(GameObject loot, SunstoneLootKind kind)
    {
        if (kind == SunstoneLootKind.Grenade)
        {
            SphereCollider sphere = loot.AddComponent<SphereCollider>();
            sphere.radius = 0.22f;
            sphere.center = new Vector3(0f, 0.11f, 0f);
            return sphere;
        }

        BoxCollider box = loot.AddComponent<BoxCollider>();
        box.size = kind == SunstoneLootKind.Weapon ? new Vector3(0.72f, 0.18f, 0.24f) : new Vector3(0.42f, 0.24f, 0.32f);
        // Raising the centre by half the height puts the box's bottom at the grounded root origin;
        // the 0.24 tall box centres at 0.12 and spans 0 to 0.24.
        box.center = new Vector3(0f, box.size.y * 0.5f, 0f);
        return box;
    }

    private static void BuildVisual(SunstoneLootKind kind, Transform root)
    {
        // Parts are scaled unit primitives in the root's local space; the main part takes the
        // kind's colour from MaterialFor, and the default branch draws the weapon, so any unlisted
        // kind looks like one.
        switch (kind)
        {
            case SunstoneLootKind.Health:
                AddBox(root, "med pouch", new Vector3(0f, 0.09f, 0f), new Vector3(0.34f, 0.12f, 0.23f), MaterialFor(kind));
                // The pouch, centred at 0.09 and 0.12 tall, tops out at 0.15, so the cross bars at
                // 0.154 and 0.156 sit just above it at slightly different heights.
                AddBox(root, "med cross horizontal", new Vector3(0f, 0.154f, 0f), new Vector3(0.24f, 0.014f, 0.035f), AccentMaterial(Color.white, "Loot_MedCross"));
                AddBox(root, "med cross vertical", new Vector3(0f, 0.156f, 0f), new Vector3(0.045f, 0.016f, 0.16f), AccentMaterial(Color.white, "Loot_MedCross"));
                break;
            case SunstoneLootKind.Armor:
                AddBox(root, "armor plate", new Vector3(0f, 0.08f, 0f), new Vector3(0.36f, 0.06f, 0.28f), MaterialFor(kind));
                AddBox(root, "armor strap left", new Vector3(-0.145f, 0.12f, 0f), new Vector3(0.04f, 0.035f, 0.3f), AccentMaterial(new Color(0.08f, 0.1f, 0.11f), "Loot_DarkWebbing"));
                AddBox(root, "armor strap right", new Vector3(0.145f, 0.12f, 0f), new Vector3(0.04f, 0.035f, 0.3f), AccentMaterial(new Color(0.08f, 0.1f, 0.11f), "Loot_DarkWebbing"));
                break;
            case SunstoneLootKind.Ammo:
                AddBox(root, "ammo can", new Vector3(0f, 0.095f, 0f), new Vector3(0.38f, 0.16f, 0.24f), MaterialFor(kind));
                AddBox(root, "ammo lid", new Vector3(0f, 0.19f, 0f), new Vector3(0.42f, 0.035f, 0.27f), AccentMaterial(new Color(0.24f, 0.22f, 0.14f), "Loot_AmmoLid"));
                AddCylinder(root, "ammo handle", new Vector3(0f, 0.235f, 0f), new Vector3(0.035f, 0.16f, 0.035f), new Vector3(90f, 0f, 0f), AccentMaterial(new Color(0.12f, 0.11f, 0.075f), "Loot_DarkMetal"));
                break;
            case SunstoneLootKind.Grenade:
                AddSphere(root, "frag body", new Vector3(0f, 0.12f, 0f), Vector3.one * 0.22f, MaterialFor(kind));
                AddCylinder(root, "frag cap", new Vector3(0f, 0.25f, 0f), new Vector3(0.075f, 0.035f, 0.075f), Vector3.zero, AccentMaterial(new Color(0.11f, 0.13f, 0.1f), "Loot_DarkMetal"));
                AddCylinder(root, "frag pin", new Vector3(0.08f, 0.28f, 0f), new Vector3(0.018f, 0.12f, 0.018f), new Vector3(0f, 0f, 90f), AccentMaterial(new Color(0.58f, 0.54f, 0.46f), "Loot_PinMetal"));
                break;
            default:
                AddBox(root, "dropped receiver", new Vector3(0f, 0.10f, 0f), new Vector3(0.38f, 0.08f, 0.11f), MaterialFor(kind));
                AddBox(root, "dropped stock", new Vector3(-0.30f, 0.09f, 0f), new Vector3(0.24f, 0.075f, 0.13f), AccentMaterial(new Color(0.32f, 0.18f, 0.11f), "Loot_Wood"));
                // The cylinder primitive is two units tall along local y, so a y scale of 0.36
                // makes a 0.72 long barrel; turned 90 degrees about z it lies along x, spanning
                // -0.06 to 0.66.
                AddCylinder(root, "dropped barrel", new Vector3(0.30f, 0.105f, 0f), new Vector3(0.035f, 0.36f, 0.035f), new Vector3(0f, 0f, 90f), MaterialFor(kind));
                AddBox(root, "dropped magazine", new Vector3(0.02f, 0.02f, 0f), new Vector3(0.1f, 0.15f, 0.07f), AccentMaterial(new Color(0.09f, 0.095f, 0.09f), "Loot_DarkMetal"));
                break;
        }
    }

    private static float GroundOffset(SunstoneLootKind kind)
    {
        switch (kind)
        {
            case SunstoneLootKind.Health:
                return 0.010f;
            case SunstoneLootKind.Armor:
                return 0.010f;
            case SunstoneLootKind.Ammo:
                return 0.010f;
            case SunstoneLootKind.Grenade:
                return 0.010f;
            default:
                return 0.010f;
        }
    }

    /// <summary>
    /// Casts down from 2 units above the point for up to 6 units, covering surfaces from 2 above to
    /// 4 below, and skips triggers so other pickups don't catch the ray. A target at y 1 over a
    /// floor at y 0 hits 3 units down and gives y 0.01; with no hit the scattered height is kept.
    /// </summary>
    private static Vector3 Grounded(Vector3 position, SunstoneLootKind kind)
    {
        RaycastHit hit;
        if (Physics.Raycast(position + Vector3.up * 2f, Vector3.down, out hit, 6f, ~0, QueryTriggerInteraction.Ignore))
        {
            position.y = hit.point.y + GroundOffset(kind);
        }
        return position;
    }

    /// <summary>
    /// Makes a new Standard material per call in the kind's colour; Weapon gets slightly higher
    /// metallic and smoothness, each set only if the shader has that property, and emission is
    /// switched off.
    /// </summary>
    private static Material MaterialFor(SunstoneLootKind kind)
    {
        Material material = new Material(Shader.Find("Standard"));
        Color color;
        switch (kind)
        {
            case SunstoneLootKind.Health:
                color = new Color(0.72f, 0.12f, 0.09f);
                break;
            case SunstoneLootKind.Armor:
                color = new Color(0.20f, 0.42f, 0.58f);
                break;
            case SunstoneLootKind.Ammo:
                color = new Color(0.76f, 0.58f, 0.24f);
                break;
            case SunstoneLootKind.Grenade:
                color = new Color(0.24f, 0.36f, 0.20f);
                break;
            default:
                color = new Color(0.28f, 0.30f, 0.32f);
                break;
        }
        material.color = color;
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", kind == SunstoneLootKind.Weapon ? 0.08f : 0f);
        }
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", kind == SunstoneLootKind.Weapon ? 0.22f : 0.14f);
        }
        if (material.HasProperty("_EmissionColor"))
        {
            material.DisableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", Color.black);
        }
        return material;
    }

    private static Material AccentMaterial(Color color, string name)
    {
        Material material = new Material(Shader.Find("Standard"));
        material.name = name;
        material.color = color;
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", 0.2f);
        }
        return material;
    }

    /// <summary>
    /// SetParent with false keeps these values local, so parts are placed relative to the loot root
    /// rather than the world.
    /// </summary>
    private static void AddBox(Transform parent, string name, Vector3 localPosition, Vector3 localScale, Material material)
    {
        GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
        part.name = name;
        part.transform.SetParent(parent, false);
        part.transform.localPosition = localPosition;
        part.transform.localScale = localScale;
        part.GetComponent<Renderer>().sharedMaterial = material;
        DisableCollider(part);
    }

    private static void AddSphere(Transform parent, string name, Vector3 localPosition, Vector3 localScale, Material material)
    {
        GameObject part = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        part.name = name;
        part.transform.SetParent(parent, false);
        part.transform.localPosition = localPosition;
        part.transform.localScale = localScale;
        part.GetComponent<Renderer>().sharedMaterial = material;
        DisableCollider(part);
    }

    private static void AddCylinder(Transform parent, string name, Vector3 localPosition, Vector3 localScale, Vector3 localEuler, Material material)
    {
        GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        part.name = name;
        part.transform.SetParent(parent, false);
        part.transform.localPosition = localPosition;
        part.transform.localRotation = Quaternion.Euler(localEuler);
        part.transform.localScale = localScale;
        part.GetComponent<Renderer>().sharedMaterial = material;
        DisableCollider(part);
    }

    /// <summary>
    /// Removing the primitive's collider leaves the trigger from AddPickupCollider as the item's
    /// only collider. Destroy takes effect at frame end, so disabling first keeps the collider out
    /// of physics until then.
    /// </summary>
    private static void DisableCollider(GameObject part)
    {
        Collider collider = part.GetComponent<Collider>();
        if (collider != null)
        {
            collider.enabled = false;
            Object.Destroy(collider);
        }
    }
}
