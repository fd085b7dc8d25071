/*
 * Raises quality floors in Awake, then sweeps every street marker, inactive ones included, about
 * every 0.95 s of unscaled time. Each sweep turns the marker's subtree into pure presentation:
 * colliders and animators are disabled and rigidbodies become kinematic and non-colliding.
 * Renderer shadow and probe settings follow the marker's Decal flag. Of the marker's fields, only
 * Decal is read here.
 */
using UnityEngine;

/// Final v3.79.0: asset-driven city presentation has no user toggle and its
/// role markers never own runtime gameplay interaction.
/// v3.75.0: presentation raises the quality floor for shadows, LOD and anisotropy.
public sealed class SunstoneAssetDrivenStreetReplacementRuntimeV3750 : MonoBehaviour {
    const float SweepInterval = 0.95f;
    float nextSweep;

    void Awake() { ApplyQuality(); Sweep(); }
    /// <summary>
    /// Unscaled time keeps sweeps running while timeScale is 0. nextSweep starts at 0, so the first
    /// LateUpdate repeats the Awake sweep.
    /// </summary>
    void LateUpdate() { if (Time.unscaledTime < nextSweep) return; nextSweep = Time.unscaledTime + SweepInterval; Sweep(); }

    static void ApplyQuality() {
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
        QualitySettings.masterTextureLimit = 0;
        QualitySettings.antiAliasing = Mathf.Max(QualitySettings.antiAliasing, 4);
        // Max only ever raises these values, so they coexist with other floors without lowering
        // them.
        QualitySettings.shadowCascades = Mathf.Max(QualitySettings.shadowCascades, 4);
        QualitySettings.shadowDistance = Mathf.Max(QualitySettings.shadowDistance, 220f);
        QualitySettings.lodBias = Mathf.Max(QualitySettings.lodBias, 1.8f);
    }

    static void Sweep() {
        // Including inactive markers neutralises their colliders and bodies before the markers are
        // activated.
        foreach (SunstoneV3750AssetStreetMarker marker in FindObjectsByType<SunstoneV3750AssetStreetMarker>(FindObjectsInactive.Include, FindObjectsSortMode.None)) {
            if (marker == null) continue;
            GameObject go = marker.gameObject;
            if (go == null) continue;
            foreach (Collider c in go.GetComponentsInChildren<Collider>(true)) if (c != null) c.enabled = false;
            foreach (Rigidbody rb in go.GetComponentsInChildren<Rigidbody>(true)) if (rb != null) { rb.isKinematic = true; rb.detectCollisions = false; rb.useGravity = false; }
            foreach (Animator a in go.GetComponentsInChildren<Animator>(true)) if (a != null) a.enabled = false;
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) {
                // Particle, line and trail renderers keep their own shadow and probe settings.
                if (r == null || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                // Decals neither cast nor receive shadows and use no probes. All other renderers
                // cast and receive shadows and blend light and reflection probes.
                r.shadowCastingMode = marker.Decal ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
                r.receiveShadows = !marker.Decal;
                r.lightProbeUsage = marker.Decal ? UnityEngine.Rendering.LightProbeUsage.Off : UnityEngine.Rendering.LightProbeUsage.BlendProbes;
                r.reflectionProbeUsage = marker.Decal ? UnityEngine.Rendering.ReflectionProbeUsage.Off : UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
            }
        }
    }
}

public sealed class SunstoneV3750AssetStreetMarker : MonoBehaviour {
    public string Role;
    public string Source;
    public string AssetPath;
    public int Slot;
    public bool Decal;
    public Color FallbackTint;
}
