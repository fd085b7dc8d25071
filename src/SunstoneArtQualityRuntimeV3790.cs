/*
 * Before the first scene loads, creates one persistent object, unless a PlayerPrefs flag is 0 or
 * one already exists. That object reapplies quality floors roughly every 0.75 s and runs a fixed
 * sequence of scene passes. The passes replace materials with missing or scriptable-pipeline
 * shaders by built-in ones, tint weapon parts through property blocks, toggle weapon view models,
 * lay dead bots' visuals on the ground, and pin tanks as kinematic bodies. They also add a grading
 * component to each camera. Two static dictionaries live across scenes, and the grounding passes
 * share TryGroundY's downward raycast.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// v3.79/3.79.0 asset and material consolidation. The committed pass uses the
/// final intended art upgrades (street/weapon/bot/tank presentation) rather
/// than providing a menu choice. Direct asset replacements remain owned by the
/// editor scenes; this guard repairs broken material shaders, preserves the
/// imported gunplay presentation, grounds corpses and stabilizes kinematic tanks.
public sealed class SunstoneArtQualityRuntimeV3790 : MonoBehaviour {
    /// <summary>
    /// Scans follow scaled Time.time, so they stop while timeScale is 0.
    /// </summary>
    const float ScanInterval = 0.75f;
    /// <summary>
    /// Keyed by the original material, so each broken material is rebuilt once and every renderer
    /// sharing it gets the same replacement.
    /// </summary>
    static readonly Dictionary<Material, Material> FixedMaterialCache = new Dictionary<Material, Material>();
    /// <summary>
    /// One reusable block per renderer, so tinting does not allocate a new block on every scan.
    /// </summary>
    static readonly Dictionary<Renderer, MaterialPropertyBlock> Blocks = new Dictionary<Renderer, MaterialPropertyBlock>();
    Shader standard;
    float nextScan;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Bootstrap() {
        // The default of 1 means the runtime starts unless the key is stored as 0.
        if (PlayerPrefs.GetInt("ss_art_quality_3790", 1) == 0) return;
        if (FindAnyObjectByType<SunstoneArtQualityRuntimeV3790>() != null) return;
        GameObject go = new GameObject("Sunstone Art Quality Runtime v3.79.0");
        // Survives scene loads, so later scenes are scanned too.
        DontDestroyOnLoad(go);
        go.AddComponent<SunstoneArtQualityRuntimeV3790>();
    }

    void Awake() {
        standard = Shader.Find("Standard") ?? Shader.Find("Diffuse");
        ApplyQualitySettings();
        ScanScene();
    }

    void Update() {
        // nextScan starts at 0, so the first Update scans again right after Awake. Scans are
        // spaced ScanInterval apart from then on.
        if (Time.time < nextScan) return;
        nextScan = Time.time + ScanInterval;
        ApplyQualitySettings();
        ScanScene();
    }

    /// <summary>
    /// Antialiasing, shadow distance and cascades are raised only as floors via Max. Because it
    /// runs every scan, any lower value set elsewhere is raised again within one interval.
    /// </summary>
    void ApplyQualitySettings() {
        QualitySettings.masterTextureLimit = 0;
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
        QualitySettings.antiAliasing = Mathf.Max(QualitySettings.antiAliasing, 4);
        QualitySettings.shadowDistance = Mathf.Max(QualitySettings.shadowDistance, 90f);
        QualitySettings.shadowCascades = Mathf.Max(QualitySettings.shadowCascades, 2);
        QualitySettings.softParticles = true;
        QualitySettings.vSyncCount = 0;
    }

    /// <summary>
    /// Materials are repaired before weapons are tinted, so weapon renderers already hold their
    /// rebuilt materials when the _Color override is applied.
    /// </summary>
    void ScanScene() {
        FixBrokenMaterials();
        PolishWeaponMaterials();
        FixWeaponVisualStack();
        EnforceBotCorpseGrounding();
        StabilizeTanks();
        AttachCameraGrade();
    }

    void FixBrokenMaterials() {
        // Only active objects are visited. Renderers activated later are repaired on the next scan
        // after they become active.
        foreach (Renderer renderer in FindObjectsByType<Renderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
            if (renderer == null) continue;
            // The array is edited and written back only when a slot changed, so healthy renderers
            // are not reassigned on every scan.
            Material[] materials = renderer.sharedMaterials;
            bool changed = false;
            for (int i = 0; i < materials.Length; i++) {
                Material mat = materials[i];
                if (mat == null || !IsBrokenShader(mat.shader)) continue;
                if (!FixedMaterialCache.TryGetValue(mat, out Material replacement)) {
                    // The particle shader choice comes from the first renderer found with this
                    // material. Later renderers reuse that cached replacement whatever their type.
                    replacement = RebuildBuiltInMaterial(mat, renderer is ParticleSystemRenderer);
                    FixedMaterialCache[mat] = replacement;
                }
                materials[i] = replacement;
                changed = true;
            }
            if (changed) renderer.sharedMaterials = materials;
        }
    }

    /// <summary>
    /// A null shader, the error shader, or a URP, HDRP or Shader Graph name counts as broken.
    /// Replacements use built-in shaders, so they are not matched again.
    /// </summary>
    bool IsBrokenShader(Shader shader) {
        if (shader == null) return true;
        string n = shader.name;
        return n.Contains("InternalErrorShader") || n.StartsWith("Universal Render Pipeline/")
            || n.StartsWith("HDRP/") || n.StartsWith("Shader Graphs/");
    }

    Material RebuildBuiltInMaterial(Material source, bool particle) {
        Shader shader = particle ? (Shader.Find("Legacy Shaders/Particles/Alpha Blended") ?? Shader.Find("Sprites/Default") ?? standard) : standard;
        Material material = new Material(shader) { name = source.name + " v3790 fixed" };
        // Only colour and main texture carry over, read from built-in names or their URP
        // equivalents. Every other property of the source is dropped.
        if (source.HasProperty("_Color")) material.color = source.GetColor("_Color");
        else if (source.HasProperty("_BaseColor")) material.color = source.GetColor("_BaseColor");
        Texture main = null;
        if (source.HasProperty("_MainTex")) main = source.GetTexture("_MainTex");
        if (main == null && source.HasProperty("_BaseMap")) main = source.GetTexture("_BaseMap");
        if (main != null) material.mainTexture = main;
        return material;
    }

    void PolishWeaponMaterials() {
        foreach (SunstoneWeapon weapon in FindObjectsByType<SunstoneWeapon>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
            if (weapon == null) continue;
            Color skinTint = SunstoneWeaponSkinState.SkinTint(SunstoneWeaponSkinState.GetSkin(weapon.CurrentWeaponName ?? string.Empty));
            foreach (Renderer renderer in weapon.GetComponentsInChildren<Renderer>(true)) {
                if (renderer == null || renderer is LineRenderer || renderer is TrailRenderer) continue;
                // The lowercased path runs from the scene root, so a keyword in any ancestor name
                // matches. For example, everything under a "View Arms" object is skipped.
                string path = HierarchyPath(renderer.transform).ToLowerInvariant();
                if (path.Contains("view arms") || path.Contains("muzzle") || path.Contains("flash")) continue;
                MaterialPropertyBlock block = BlockFor(renderer);
                // The base grey takes 22% of the skin tint. Wood, stock or grip parts become brown
                // with 12%, and mag, sight, rail or trigger parts become near-black with 8%. Wood
                // keywords are tested first, so a path holding both "grip" and "mag" turns brown.
                Color color = Color.Lerp(new Color(0.34f, 0.34f, 0.32f, 1f), skinTint, 0.22f);
                if (path.Contains("wood") || path.Contains("stock") || path.Contains("grip")) color = Color.Lerp(new Color(0.25f, 0.13f, 0.065f, 1f), skinTint, 0.12f);
                else if (path.Contains("mag") || path.Contains("sight") || path.Contains("rail") || path.Contains("trigger")) color = Color.Lerp(new Color(0.055f, 0.058f, 0.055f, 1f), skinTint, 0.08f);
                // BlockFor first reads the renderer's current block, so other overrides already
                // set on it survive this colour change.
                block.SetColor("_Color", color);
                renderer.SetPropertyBlock(block);
            }
        }
    }

    void FixWeaponVisualStack() {
        foreach (SunstoneWeapon weapon in FindObjectsByType<SunstoneWeapon>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
            if (weapon == null) continue;
            Transform oldLibrary = weapon.transform.Find("Imported Weapon Library");
            if (oldLibrary != null && oldLibrary.gameObject.activeSelf) oldLibrary.gameObject.SetActive(false);
            Transform fallbackView = weapon.transform.Find("View Model");
            Transform imported = FindImportedViewWeapon(weapon.transform);
            // The fallback view model is only toggled when an active imported weapon exists.
            // Otherwise it is left as it is.
            if (fallbackView != null && imported != null && imported.gameObject.activeInHierarchy) {
                string name = weapon.CurrentWeaponName ?? string.Empty;
                // "Assault Rifle" counts as a rifle and hides the fallback view. "DMR Rifle" or
                // "LMG" keeps the fallback visible.
                bool rifle = name.Contains("Rifle") && !name.Contains("DMR") && !name.Contains("SMG") && !name.Contains("LMG");
                fallbackView.gameObject.SetActive(!rifle);
            }
        }
    }

    static Transform FindImportedViewWeapon(Transform weaponRoot) {
        // Search only this weapon's direct children.
        for (int i = 0; i < weaponRoot.childCount; i++) {
            Transform child = weaponRoot.GetChild(i);
            string name = child.name.ToLowerInvariant();
            // Matching ignores case, and the first child in sibling order wins.
            if (name.Contains("viewweapon") || name.Contains("rifle_001")) return child;
        }
        return null;
    }

    void EnforceBotCorpseGrounding() {
        foreach (DamageableTarget target in FindObjectsByType<DamageableTarget>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
            // Only dead targets that carry SunstoneEnemyShooter are posed.
            if (target == null || target.IsAlive || target.GetComponent<SunstoneEnemyShooter>() == null) continue;
            Transform visual = target.transform.Find("Bot Visual Root");
            if (visual == null) continue;
            // The bot's own colliders are ignored so the ray does not stop on its body.
            if (!TryGroundY(target.transform.position, target.GetComponentsInChildren<Collider>(), out float groundY)) continue;
            // Multiplying by the odd 29 keeps parity, so an even absolute name hash gives +82 and
            // an odd one gives -82. The pose is therefore the same on every scan for a given name.
            float direction = (Mathf.Abs(target.name.GetHashCode()) * 29 & 1) == 0 ? 82f : -82f;
            visual.rotation = Quaternion.Euler(0f, target.transform.eulerAngles.y + direction, 88f);
            visual.position = new Vector3(target.transform.position.x, visual.position.y, target.transform.position.z);
            if (TryBounds(visual.gameObject, out Bounds bounds)) {
                // Moves the lowest bound to 0.018 above ground, limited to 1.2 per scan. A visual
                // 2 m too low rises 1.2 now and closes the rest on the next scan, because each
                // scan keeps the current height.
                float correction = Mathf.Clamp(groundY + 0.018f - bounds.min.y, -1.2f, 1.2f);
                visual.position += Vector3.up * correction;
            } else {
                // Without enabled renderers there are no bounds, so the visual is placed at a
                // fixed 0.12 above ground.
                visual.position = new Vector3(target.transform.position.x, groundY + 0.12f, target.transform.position.z);
            }
        }
    }

    void StabilizeTanks() {
        foreach (SunstoneTank tank in FindObjectsByType<SunstoneTank>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
            if (tank == null) continue;
            foreach (Rigidbody body in tank.GetComponentsInChildren<Rigidbody>(true)) {
                if (body == null) continue;
                // Each child body, inactive ones included, becomes kinematic without gravity, with
                // at least 30000 mass and pitch and roll frozen.
                body.isKinematic = true; body.useGravity = false; body.mass = Mathf.Max(body.mass, 30000f);
                body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            }
            if (TryGroundY(tank.transform.position, tank.GetComponentsInChildren<Collider>(), out float groundY)) {
                // The Lerp factor is one frame's deltaTime*12 even though this runs once per scan.
                // At 60 fps that closes 20% of the gap per scan, and Lerp clamps the factor at 1
                // when frames exceed 1/12 s.
                Vector3 position = tank.transform.position; position.y = Mathf.Lerp(position.y, groundY + Mathf.Max(0.24f, tank.groundOffset), Time.deltaTime * 12f);
                tank.transform.position = position;
            }
            // Pitch and roll are zeroed while yaw is kept.
            tank.transform.rotation = Quaternion.Euler(0f, tank.transform.eulerAngles.y, 0f);
        }
    }

    void AttachCameraGrade() {
        foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) {
            // Each active camera gets one grading component. The null check makes repeat scans add
            // no duplicates.
            if (camera && camera.GetComponent<SunstoneArtQualityCameraGradeV3790>() == null) camera.gameObject.AddComponent<SunstoneArtQualityCameraGradeV3790>();
        }
    }

    static bool TryGroundY(Vector3 position, Collider[] ignore, out float groundY) {
        groundY = float.NaN;
        // The ray spans from 5 above to 7 below the position and keeps the highest valid hit. At
        // y=10, hits at 11.5 (over 11), 10.2 and 9 give ground 10.2. It returns false when nothing
        // valid is hit.
        RaycastHit[] hits = Physics.RaycastAll(position + Vector3.up * 5f, Vector3.down, 12f, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++) {
            if (hits[i].collider == null || hits[i].collider.isTrigger || Contains(ignore, hits[i].collider) || hits[i].point.y > position.y + 1f) continue;
            if (float.IsNaN(groundY) || hits[i].point.y > groundY) groundY = hits[i].point.y;
        }
        return !float.IsNaN(groundY);
    }

    static bool Contains(Collider[] colliders, Collider target) {
        if (colliders == null || target == null) return false;
        for (int i = 0; i < colliders.Length; i++) if (colliders[i] == target) return true;
        return false;
    }

    static bool TryBounds(GameObject root, out Bounds bounds) {
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
        bounds = default; bool initialized = false;
        for (int i = 0; i < renderers.Length; i++) {
            Renderer r = renderers[i]; if (r == null || !r.enabled) continue;
            // Takes the union of the world bounds of every renderer whose component is enabled.
            if (!initialized) { bounds = r.bounds; initialized = true; } else bounds.Encapsulate(r.bounds);
        }
        return initialized;
    }

    static MaterialPropertyBlock BlockFor(Renderer renderer) {
        if (!Blocks.TryGetValue(renderer, out MaterialPropertyBlock block) || block == null) { block = new MaterialPropertyBlock(); Blocks[renderer] = block; }
        renderer.GetPropertyBlock(block); return block;
    }

    static string HierarchyPath(Transform transform) {
        StringBuilder sb = new StringBuilder();
        // Walks up to the root, prepending each name, which yields "Root/Child/Leaf".
        for (Transform cur = transform; cur != null; cur = cur.parent) { if (sb.Length > 0) sb.Insert(0, "/"); sb.Insert(0, cur.name); }
        return sb.ToString();
    }
}

/// <summary>
/// Reapplied before every cull of its camera, so other code lowering these settings is overridden
/// before rendering. The near clip becomes at most 0.035 and the far clip at least 380.
/// </summary>
public sealed class SunstoneArtQualityCameraGradeV3790 : MonoBehaviour {
    Camera targetCamera;
    void Awake() { targetCamera = GetComponent<Camera>(); Apply(); }
    void OnPreCull() { Apply(); }
    void Apply() {
        if (targetCamera == null) return;
        targetCamera.allowHDR = true;
        targetCamera.allowMSAA = true;
        targetCamera.nearClipPlane = Mathf.Min(targetCamera.nearClipPlane, 0.035f);
        targetCamera.farClipPlane = Mathf.Max(targetCamera.farClipPlane, 380f);
    }
}
