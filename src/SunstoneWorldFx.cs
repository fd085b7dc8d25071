/*
 * Spawns short-lived hit effects from primitives and line renderers: a decal, dust motes or blood
 * mist and sparks at a bullet impact, and smoke puffs at a muzzle. Spawn classifies the hit
 * collider into a surface kind, which picks decal colour, dust tint and count, and whether sparks
 * appear. Materials are made on first use, cached in static fields and reused. Motes, mist and
 * smoke get a SunstoneFxFader that copies the material per object, moves, grows and fades it, then
 * destroys it; decals and sparks use cached materials directly and end on timed Destroy calls.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SunstoneImpactFx
{
    /// <summary>
    /// When true, Spawn skips the decal but still spawns motes, mist and sparks.
    /// </summary>
    public static bool SuppressPersistentDecals;

    /// <summary>
    /// Created on first use and then reused; the five decal fields hold one material per surface
    /// kind, shared by every decal of that kind.
    /// </summary>
    private static Material sparkMaterial;
    private static Material stoneDecalMaterial;
    private static Material sandDecalMaterial;
    private static Material woodDecalMaterial;
    private static Material metalDecalMaterial;
    private static Material bloodDecalMaterial;
    private static Material dustMaterial;
    private static Material smokeMaterial;
    private static Material bloodMistMaterial;
    private static readonly Dictionary<SunstoneImpactSurface, Material> dustMaterials = new Dictionary<SunstoneImpactSurface, Material>();
    private static Texture2D decalMask;

    public static void Spawn(Vector3 point, Vector3 normal)
    {
        // A null collider classifies as Stone, so this gives a stone decal, dust and three sparks.
        Spawn(point, normal, null);
    }

    public static void Spawn(Vector3 point, Vector3 normal, Collider surface)
    {
        // A near-zero normal falls back to up; otherwise it is normalized so the offsets scaled by
        // it below are in world units.
        normal = normal.sqrMagnitude > 0.001f ? normal.normalized : Vector3.up;
        SunstoneImpactSurface kind = Classify(surface);
        if (!SuppressPersistentDecals)
        {
            SpawnDecal(point, normal, kind);
        }

        // Flesh gets blood mist only; other kinds get dust, and Metal adds 7 sparks and Stone 3,
        // while Sand and Wood get none.
        if (kind == SunstoneImpactSurface.Flesh)
        {
            SpawnBloodMist(point, normal);
        }
        else
        {
            SpawnDust(point, normal, kind);
            if (kind == SunstoneImpactSurface.Metal || kind == SunstoneImpactSurface.Stone)
            {
                SpawnSparks(point, normal, kind == SunstoneImpactSurface.Metal ? 7 : 3);
            }
        }
    }

    public static void SpawnMuzzleSmoke(Vector3 point, Vector3 direction)
    {
        direction = direction.sqrMagnitude > 0.001f ? direction.normalized : Vector3.forward;
        for (int i = 0; i < 3; i++)
        {
            Vector3 offset = direction * Random.Range(0.02f, 0.08f) + Random.insideUnitSphere * 0.018f;
            GameObject puff = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            puff.name = "Muzzle Smoke Puff";
            puff.transform.position = point + offset;
            puff.transform.localScale = Vector3.one * Random.Range(0.035f, 0.075f);
            Object.Destroy(puff.GetComponent<Collider>());
            puff.GetComponent<Renderer>().material = SmokeMaterial();
            // The fader's Awake runs inside AddComponent and copies the material present then, so
            // it must come after the smoke material is set; its fields are filled afterwards,
            // which works because Awake does not read them.
            SunstoneFxFader fader = puff.AddComponent<SunstoneFxFader>();
            fader.velocity = direction * Random.Range(0.16f, 0.34f) + Vector3.up * Random.Range(0.03f, 0.1f);
            fader.lifetime = Random.Range(0.28f, 0.48f);
            fader.grow = Random.Range(0.18f, 0.32f);
        }
    }

    /// <summary>
    /// First match wins: Flesh for a DamageableTarget or SunstonePlayerHealth on the collider or a
    /// parent, then keyword groups in the order metal, wood, sand, else Stone. A "Gun Crate" is
    /// Metal since "gun" is tested before "crate"; a collider "Floor" with material "Concrete"
    /// gives "floor concrete", so Sand.
    /// </summary>
    private static SunstoneImpactSurface Classify(Collider surface)
    {
        if (surface == null)
        {
            return SunstoneImpactSurface.Stone;
        }

        if (surface.GetComponentInParent<DamageableTarget>() != null ||
            surface.GetComponentInParent<SunstonePlayerHealth>() != null)
        {
            return SunstoneImpactSurface.Flesh;
        }

        Renderer renderer = surface.GetComponentInParent<Renderer>();
        // The renderer is searched from the collider's object upward and its material name joined
        // to the collider name; lowercasing lets "Metal" and "METAL" match alike.
        string text = (surface.name + " " + (renderer != null && renderer.sharedMaterial != null ? renderer.sharedMaterial.name : "")).ToLowerInvariant();
        if (text.Contains("metal") || text.Contains("barrel") || text.Contains("tank") || text.Contains("gun") || text.Contains("generator"))
        {
            return SunstoneImpactSurface.Metal;
        }
        if (text.Contains("wood") || text.Contains("crate") || text.Contains("box") || text.Contains("door") || text.Contains("plank"))
        {
            return SunstoneImpactSurface.Wood;
        }
        if (text.Contains("sand") || text.Contains("terrain") || text.Contains("floor"))
        {
            return SunstoneImpactSurface.Sand;
        }
        return SunstoneImpactSurface.Stone;
    }

    private static void SpawnDecal(Vector3 point, Vector3 normal, SunstoneImpactSurface kind)
    {
        GameObject decal = GameObject.CreatePrimitive(PrimitiveType.Quad);
        decal.name = "Bullet Impact Decal";
        decal.transform.position = point + normal * 0.019f;
        // LookRotation needs an up vector not parallel to its forward; within about 20 degrees of
        // vertical, where |dot| exceeds 0.94, forward replaces up. The random roll about the
        // normal then varies each mark's angle.
        Vector3 up = Mathf.Abs(Vector3.Dot(normal, Vector3.up)) > 0.94f ? Vector3.forward : Vector3.up;
        decal.transform.rotation = Quaternion.LookRotation(normal, up) * Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
        float baseSize = kind == SunstoneImpactSurface.Flesh ? Random.Range(0.035f, 0.065f) : Random.Range(0.014f, 0.034f);
        float stretch = Random.Range(0.65f, 1.2f);
        // Flesh marks use 0.035–0.065 and others 0.014–0.034, with x stretched by 0.65–1.2; base
        // 0.02 with stretch 1.1 gives a 0.022 by 0.02 oval.
        decal.transform.localScale = new Vector3(baseSize * stretch, baseSize, baseSize);
        Object.Destroy(decal.GetComponent<Collider>());
        decal.GetComponent<Renderer>().sharedMaterial = DecalMaterial(kind);
        // Decals use the cached sharedMaterial, so destroying the quad leaves nothing else to
        // free; they last 3 s on flesh and 2.4 s elsewhere.
        Object.Destroy(decal, kind == SunstoneImpactSurface.Flesh ? 3f : 2.4f);
    }

    private static void SpawnDust(Vector3 point, Vector3 normal, SunstoneImpactSurface kind)
    {
        // Sand throws 8 motes, other kinds 5; the tint matters only the first time a kind's
        // material is built.
        int count = kind == SunstoneImpactSurface.Sand ? 8 : 5;
        Color tint = DustTint(kind);
        Material material;
        if (!dustMaterials.TryGetValue(kind, out material))
        {
            material = dustMaterials[kind] = ParticleMaterial(tint, 0.35f);
        }
        for (int i = 0; i < count; i++)
        {
            // Crossing the normal with a random direction gives a sideways vector; if the two are
            // nearly parallel the cross is tiny and normalizes to zero, so right is used.
            Vector3 side = Vector3.Cross(normal, Random.onUnitSphere).normalized;
            if (side.sqrMagnitude < 0.001f)
            {
                side = Vector3.right;
            }
            Vector3 velocity = normal * Random.Range(0.12f, 0.38f) + side * Random.Range(-0.28f, 0.28f) + Vector3.up * Random.Range(0.02f, 0.18f);
            GameObject mote = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            mote.name = "Impact Dust Mote";
            mote.transform.position = point + normal * 0.035f + Random.insideUnitSphere * 0.025f;
            mote.transform.localScale = Vector3.one * Random.Range(0.025f, 0.065f);
            Object.Destroy(mote.GetComponent<Collider>());
            // Motes of a surface kind share one material; the fader takes its own instance of it,
            // so each mote still fades on its own.
            mote.GetComponent<Renderer>().material = material;
            SunstoneFxFader fader = mote.AddComponent<SunstoneFxFader>();
            fader.velocity = velocity;
            fader.lifetime = Random.Range(0.22f, 0.44f);
            fader.grow = Random.Range(0.08f, 0.18f);
        }
    }

    private static void SpawnBloodMist(Vector3 point, Vector3 normal)
    {
        for (int i = 0; i < 5; i++)
        {
            GameObject mist = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            mist.name = "Hit Blood Mist";
            mist.transform.position = point + normal * 0.035f + Random.insideUnitSphere * 0.02f;
            mist.transform.localScale = Vector3.one * Random.Range(0.022f, 0.052f);
            Object.Destroy(mist.GetComponent<Collider>());
            mist.GetComponent<Renderer>().material = BloodMistMaterial();
            SunstoneFxFader fader = mist.AddComponent<SunstoneFxFader>();
            fader.velocity = normal * Random.Range(0.05f, 0.18f) + Random.insideUnitSphere * 0.16f;
            fader.lifetime = Random.Range(0.18f, 0.32f);
            fader.grow = Random.Range(0.05f, 0.12f);
        }
    }

    /// <summary>
    /// Draws short streaks that fly mostly along the surface, weighting sideways by 0.45–1 against
    /// outward 0.08–0.26 before normalizing. Each is 0.12–0.42 long, tapers from 0.012 to 0.002
    /// wide, fades to zero alpha at its tip and lasts 0.065 s, about four frames at 60 fps.
    /// </summary>
    private static void SpawnSparks(Vector3 point, Vector3 normal, int count)
    {
        Material material = SparkMaterial();
        for (int i = 0; i < count; i++)
        {
            Vector3 side = Vector3.Cross(normal, Random.onUnitSphere).normalized;
            if (side.sqrMagnitude < 0.001f)
            {
                side = Vector3.right;
            }
            Vector3 direction = (side * Random.Range(0.45f, 1f) + normal * Random.Range(0.08f, 0.26f)).normalized;
            float length = Random.Range(0.12f, 0.42f);
            GameObject spark = new GameObject("Impact Spark Line");
            LineRenderer line = spark.AddComponent<LineRenderer>();
            line.positionCount = 2;
            line.SetPosition(0, point + normal * 0.025f);
            line.SetPosition(1, point + normal * 0.025f + direction * length);
            line.startWidth = 0.012f;
            line.endWidth = 0.002f;
            line.material = material;
            line.startColor = new Color(1f, 0.72f, 0.22f, 0.95f);
            line.endColor = new Color(1f, 0.18f, 0.04f, 0f);
            Object.Destroy(spark, 0.065f);
        }
    }

    private static Color DustTint(SunstoneImpactSurface kind)
    {
        switch (kind)
        {
            case SunstoneImpactSurface.Sand:
                return new Color(0.73f, 0.63f, 0.42f);
            case SunstoneImpactSurface.Wood:
                return new Color(0.42f, 0.27f, 0.15f);
            case SunstoneImpactSurface.Metal:
                return new Color(0.45f, 0.48f, 0.47f);
            default:
                return new Color(0.58f, 0.52f, 0.44f);
        }
    }

    private static Material SparkMaterial()
    {
        if (sparkMaterial == null)
        {
            sparkMaterial = new Material(Shader.Find("Sprites/Default"));
        }

        return sparkMaterial;
    }

    private static Material DecalMaterial(SunstoneImpactSurface kind)
    {
        switch (kind)
        {
            case SunstoneImpactSurface.Sand:
                return sandDecalMaterial ?? (sandDecalMaterial = MakeDecal(new Color(0.25f, 0.19f, 0.11f, 0.23f), 0.02f));
            case SunstoneImpactSurface.Wood:
                return woodDecalMaterial ?? (woodDecalMaterial = MakeDecal(new Color(0.1f, 0.055f, 0.028f, 0.34f), 0.04f));
            case SunstoneImpactSurface.Metal:
                return metalDecalMaterial ?? (metalDecalMaterial = MakeDecal(new Color(0.025f, 0.027f, 0.026f, 0.38f), 0.22f));
            case SunstoneImpactSurface.Flesh:
                return bloodDecalMaterial ?? (bloodDecalMaterial = MakeDecal(new Color(0.24f, 0.025f, 0.018f, 0.42f), 0.04f));
            default:
                return stoneDecalMaterial ?? (stoneDecalMaterial = MakeDecal(new Color(0.035f, 0.03f, 0.024f, 0.28f), 0.06f));
        }
    }

    /// <summary>
    /// Switches the Standard shader to alpha blending through _Mode 3, the blend factors, keywords
    /// and ZWrite off; queue 3001 draws decals after particle materials at 3000. Final alpha is the
    /// colour's alpha times the mask's.
    /// </summary>
    private static Material MakeDecal(Color color, float smoothness)
    {
        Material material = new Material(Shader.Find("Standard"))
        {
            color = color,
            mainTexture = DecalMask()
        };
        material.SetFloat("_Mode", 3f);
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 0);
        material.DisableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = 3001;
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", smoothness);
        }
        return material;
    }

    private static Texture2D DecalMask()
    {
        if (decalMask != null)
        {
            return decalMask;
        }

        const int size = 32;
        decalMask = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            name = "Sunstone Soft Impact Decal Mask",
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Maps pixel centres into (-1, 1): x 0 gives -0.96875 and x 31 gives 0.96875.
                float u = (x + 0.5f) / size * 2f - 1f;
                float v = (y + 0.5f) / size * 2f - 1f;
                float distance = Mathf.Sqrt(u * u + v * v);
                // 1 within distance 0.62, 0 at 1 or beyond, linear between; distance 0.81 gives
                // 0.5, SmoothStep keeps 0.5, and noise then scales it by 0.72 to 1, so corners are
                // clear and the rim is uneven.
                float softCircle = Mathf.Clamp01((1f - distance) / 0.38f);
                float grain = Mathf.PerlinNoise(x * 0.31f, y * 0.31f);
                float alpha = Mathf.SmoothStep(0f, 1f, softCircle) * (grain * 0.28f + 0.72f);
                decalMask.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        // Uploads without mipmaps and drops the readable CPU copy, so SetPixel no longer works on
        // the mask after this.
        decalMask.Apply(false, true);
        return decalMask;
    }

    private static Material DustMaterial()
    {
        return dustMaterial ?? (dustMaterial = ParticleMaterial(new Color(0.62f, 0.54f, 0.42f), 0.34f));
    }

    private static Material SmokeMaterial()
    {
        return smokeMaterial ?? (smokeMaterial = ParticleMaterial(new Color(0.45f, 0.43f, 0.38f), 0.26f));
    }

    private static Material BloodMistMaterial()
    {
        return bloodMistMaterial ?? (bloodMistMaterial = ParticleMaterial(new Color(0.34f, 0.04f, 0.025f), 0.38f));
    }

    private static Material MakeOpaque(Color color, float smoothness)
    {
        Material material = new Material(Shader.Find("Standard")) { color = color };
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", smoothness);
        }
        return material;
    }

    /// <summary>
    /// Shared recipe for dust, smoke and mist: alpha overrides the colour's own, blending as in
    /// MakeDecal but untextured and at queue 3000.
    /// </summary>
    private static Material ParticleMaterial(Color color, float alpha)
    {
        Material material = new Material(Shader.Find("Standard"));
        color.a = alpha;
        material.color = color;
        material.SetFloat("_Mode", 3f);
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 0);
        material.DisableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHABLEND_ON");
        material.renderQueue = 3000;
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", 0.08f);
        }
        return material;
    }
}

/// <summary>
/// Moves a puff at a fixed velocity, grows it, fades its alpha linearly and destroys it once age
/// reaches lifetime; spawners fill the public fields right after AddComponent.
/// </summary>
public sealed class SunstoneFxFader : MonoBehaviour
{
    public Vector3 velocity;
    public float lifetime = 0.35f;
    /// <summary>
    /// Added to every scale axis per second; a 0.05 puff with grow 0.25 reaches 0.15 after 0.4 s.
    /// </summary>
    public float grow = 0.12f;
    private float age;
    private Material material;
    private Color baseColor;

    /// <summary>
    /// Reads the renderer's material, which makes it a per-object instance, so the alpha changes
    /// below affect only this object; OnDestroy releases that instance.
    /// </summary>
    private void Awake()
    {
        Renderer renderer = GetComponent<Renderer>();
        material = renderer != null ? renderer.material : null;
        baseColor = material != null && material.HasProperty("_Color") ? material.color : Color.white;
    }

    private void OnDestroy()
    {
        if (material != null)
        {
            Object.Destroy(material);
        }
    }

    private void Update()
    {
        age += Time.deltaTime;
        transform.position += velocity * Time.deltaTime;
        transform.localScale += Vector3.one * grow * Time.deltaTime;
        if (material != null && material.HasProperty("_Color"))
        {
            Color color = baseColor;
            // Max keeps a zero lifetime from dividing by zero. With base alpha 0.35, lifetime 0.4
            // and age 0.1, alpha is 0.35 × 0.75 ≈ 0.26.
            color.a = baseColor.a * Mathf.Clamp01(1f - age / Mathf.Max(0.01f, lifetime));
            material.color = color;
        }
        // Age sums frame time, so the puff ends on the first frame age reaches lifetime at any
        // frame rate; OnDestroy then frees the copied material.
        if (age >= lifetime)
        {
            Object.Destroy(gameObject);
        }
    }
}
