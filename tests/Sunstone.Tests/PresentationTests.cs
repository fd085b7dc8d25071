/*
 * Checks what the art-quality pass that BootArtPass starts does to a scene already built: quality
 * floors, rebuilt materials, weapon tints and view models, dead bot poses, camera grading and
 * street marker flags. Each test builds its objects first and then boots the pass so it can scan
 * them. Many tests then change something and call EngineHost.Frame, to show the pass repeats its
 * work each frame without redoing steps it has finished. The helpers at the bottom build bots and
 * markers and read back a renderer's property block.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public sealed class PresentationTests : SceneTest {
    [Fact]
    public void BootCreatesOneArtPassUnlessTurnedOff() {
        // Two boots must still leave one runtime component and one object with that name, so
        // repeated boots do not stack passes.
        BootArtPass();
        BootArtPass();
        Assert.Single(All<SunstoneArtQualityRuntimeV3790>());
        Assert.Equal(1, Count("Sunstone Art Quality Runtime v3.79.0"));

        // After a reset, setting this pref key to 0 switches the pass off, so the next boot
        // creates no runtime at all.
        EngineHost.Reset();
        PlayerPrefs.SetInt("ss_art_quality_3790", 0);
        BootArtPass();
        Assert.Empty(All<SunstoneArtQualityRuntimeV3790>());
    }

    [Fact]
    public void QualityFloorsAreRaisedNeverLoweredAndReapplied() {
        // Both values start above the pass's floors; the later asserts show they are kept rather
        // than lowered.
        QualitySettings.antiAliasing = 8;
        QualitySettings.lodBias = 2.5f;
        // The boot alone sets the baseline: full texture resolution, forced anisotropic filtering,
        // a shadow distance of 90 with 2 cascades, and vsync off.
        BootArtPass();
        Assert.Equal(0, QualitySettings.masterTextureLimit);
        Assert.Equal(AnisotropicFiltering.ForceEnable, QualitySettings.anisotropicFiltering);
        Assert.Equal(90f, QualitySettings.shadowDistance);
        Assert.Equal(2, QualitySettings.shadowCascades);
        Assert.Equal(0, QualitySettings.vSyncCount);

        // Adding the street replacement raises shadows to 220 with 4 cascades and leaves the
        // higher antialiasing and LOD bias set above untouched.
        new GameObject("Street").AddComponent<SunstoneAssetDrivenStreetReplacementRuntimeV3750>();
        Assert.Equal(220f, QualitySettings.shadowDistance);
        Assert.Equal(4, QualitySettings.shadowCascades);
        Assert.Equal(8, QualitySettings.antiAliasing);
        Assert.Equal(2.5f, QualitySettings.lodBias);

        // Two floors are undone by hand; one frame later both are restored, and the raised shadow
        // distance is not dropped back to the boot value.
        QualitySettings.vSyncCount = 1;
        QualitySettings.masterTextureLimit = 2;
        EngineHost.Frame();
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(0, QualitySettings.masterTextureLimit);
        Assert.Equal(220f, QualitySettings.shadowDistance);
    }

    [Fact]
    public void BrokenMaterialsAreRebuiltOnceOnBuiltInShaders() {
        // A URP Lit material keeps its colour and texture in _BaseColor and _BaseMap, which the
        // rebuild must carry over to the Standard colour and main texture.
        Color red = new Color(0.8f, 0.1f, 0.1f);
        Texture2D map = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        Material urp = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        urp.SetColor("_BaseColor", red);
        urp.SetTexture("_BaseMap", map);
        Material error = new Material(Shader.Find("Hidden/InternalErrorShader")) { color = Color.white };
        Material standard = new Material(Shader.Find("Standard"));
        GameObject props = new GameObject("Props");
        // Part gives each renderer its own Standard material, which is replaced here: first mixes
        // the URP and error materials, second shares the same URP material, and plain keeps a
        // working Standard one.
        Renderer first = Part(props, "First"), second = Part(props, "Second"), plain = Part(props, "Plain");
        first.sharedMaterials = new[] { urp, error };
        second.sharedMaterial = urp;
        plain.sharedMaterial = standard;
        ParticleSystemRenderer particles = Child(props, "Smoke").AddComponent<ParticleSystemRenderer>();
        particles.sharedMaterial = new Material(Shader.Find("Shader Graphs/Smoke"));
        BootArtPass();

        // Both renderers end up holding the same rebuilt instance, so a shared broken material is
        // converted once and the result is shared, not rebuilt per renderer.
        Material rebuilt = first.sharedMaterials[0];
        Assert.Equal("Standard", rebuilt.shader.name);
        Near(red, rebuilt.color);
        Assert.Same(map, rebuilt.mainTexture);
        Assert.Same(rebuilt, second.sharedMaterial);
        Assert.Equal("Standard", first.sharedMaterials[1].shader.name);
        Near(Color.white, first.sharedMaterials[1].color);
        // A material already on Standard stays the very same object.
        Assert.Same(standard, plain.sharedMaterial);
        // Particle renderers get a legacy alpha-blended particle shader instead of Standard.
        Assert.Equal("Legacy Shaders/Particles/Alpha Blended", particles.sharedMaterial.shader.name);

        // A later frame must not rebuild again, so the slot still holds the same instance.
        EngineHost.Frame();
        Assert.Same(rebuilt, first.sharedMaterials[0]);
    }

    [Fact]
    public void WeaponPartsAreTintedByPartAndSkinButArmsAndMuzzleAreLeftAlone() {
        // The part names pick each part's base colour and weight; children of View Arms, the
        // muzzle and the line renderer must get no property block at all.
        GameObject weaponObject = new GameObject("Weapon");
        weaponObject.AddComponent<SunstoneWeapon>().CurrentWeaponName = "Rifle";
        Renderer stock = Part(weaponObject, "Stock"), magazine = Part(weaponObject, "Magazine"), receiver = Part(weaponObject, "Receiver");
        Renderer arms = Part(Child(weaponObject, "View Arms"), "Hand"), muzzle = Part(weaponObject, "Muzzle");
        LineRenderer laser = Child(weaponObject, "Laser").AddComponent<LineRenderer>();
        BootArtPass();

        // Each expected tint is Color.Lerp from the part's base colour toward the skin tint, by
        // 0.12 for the stock, 0.08 for the magazine and 0.22 for the receiver, so the skin barely
        // shifts the dark magazine.
        Color plain = SunstoneWeaponSkinState.SkinTint(0);
        Near(Color.Lerp(new Color(0.25f, 0.13f, 0.065f), plain, 0.12f), Tint(stock));
        Near(Color.Lerp(new Color(0.055f, 0.058f, 0.055f), plain, 0.08f), Tint(magazine));
        Near(Color.Lerp(new Color(0.34f, 0.34f, 0.32f), plain, 0.22f), Tint(receiver));
        foreach (Renderer untouched in new Renderer[] { arms, muzzle, laser }) Assert.True(Block(untouched).isEmpty);

        // A new saved skin for this weapon name is picked up on the next frame, and the receiver
        // tint is recomputed with skin 4.
        PlayerPrefs.SetInt(SunstoneWeaponSkinState.PrefPrefix + "Rifle", 4);
        EngineHost.Frame();
        Near(Color.Lerp(new Color(0.34f, 0.34f, 0.32f), SunstoneWeaponSkinState.SkinTint(4), 0.22f), Tint(receiver));
    }

    [Fact]
    public void ViewStackHidesTheOldLibraryAndTheFallbackViewOnlyForPlainRifles() {
        // The weapon has the old library, the fallback View Model and a Rifle_001 child; for the
        // plain Rifle name, both the library and the fallback are hidden.
        GameObject weaponObject = new GameObject("Weapon");
        SunstoneWeapon weapon = weaponObject.AddComponent<SunstoneWeapon>();
        weapon.CurrentWeaponName = "Rifle";
        GameObject library = Child(weaponObject, "Imported Weapon Library");
        GameObject fallback = Child(weaponObject, "View Model");
        Child(weaponObject, "Rifle_001");
        BootArtPass();
        Assert.False(library.activeSelf);
        Assert.False(fallback.activeSelf);

        // Another weapon name brings the fallback back on the next frame, so the check reruns each
        // frame rather than only at boot.
        weapon.CurrentWeaponName = "DMR Rifle";
        EngineHost.Frame();
        Assert.True(fallback.activeSelf);
    }

    [Fact]
    public void DeadBotsAreLaidOnTheGroundAStepPerScan() {
        // Ground puts the floor top at y = 0.
        Ground();
        // Only a zero-health bot with a shooter counts as dead here; the live bot and the
        // shooterless dead prop keep their body at y 0.6.
        Renderer dead = Bot("Dead Bot", 0f, true, 0f), alive = Bot("Live Bot", 100f, true, 0f), prop = Bot("Dead Prop", 0f, false, 0f);
        Renderer high = Bot("High Bot", 0f, true, 8f);
        BootArtPass();
        // The high bot's body starts 8 above its root, so one scan cannot finish laying it down,
        // and the next frame lowers it by exactly 1.2 more.
        float afterFirstScan = high.bounds.min.y;
        EngineHost.Frame();
        Assert.Equal(afterFirstScan - 1.2f, high.bounds.min.y, 3);

        // The dead bot ends with its lowest bound 0.018 above the floor and its visual root turned
        // 88 degrees about z, on its side.
        Assert.Equal(0.018f, dead.bounds.min.y, 3);
        Assert.Equal(88f, dead.transform.parent.eulerAngles.z, 2);
        Assert.Equal(0.6f, alive.transform.position.y, 4);
        Assert.Equal(0.6f, prop.transform.position.y, 4);
    }

    /// <summary>
    /// The box collider is centred 1 up; the body, scaled 0.5 by 1.2 by 0.3, sits at local y 0.6
    /// under a visual root that height lifts.
    /// </summary>
    static Renderer Bot(string name, float health, bool shooter, float height) {
        GameObject bot = new GameObject(name);
        bot.AddComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
        bot.AddComponent<DamageableTarget>().health = health;
        if (shooter) bot.AddComponent<SunstoneEnemyShooter>();
        GameObject visual = Child(bot, "Bot Visual Root");
        visual.transform.localPosition = new Vector3(0f, height, 0f);
        Renderer body = Part(visual, "Body");
        body.transform.localPosition = new Vector3(0f, 0.6f, 0f);
        body.transform.localScale = new Vector3(0.5f, 1.2f, 0.3f);
        return body;
    }

    [Fact]
    public void EveryCameraIsGradedBeforeEachCull() {
        // The main camera starts with HDR and MSAA off and a short far plane; the scope camera
        // starts with a very close near plane.
        Camera wide = new GameObject("Main Camera").AddComponent<Camera>();
        wide.allowHDR = wide.allowMSAA = false;
        wide.farClipPlane = 100f;
        Camera close = new GameObject("Scope Camera").AddComponent<Camera>();
        close.nearClipPlane = 0.01f;
        BootArtPass();
        // Every camera receives the grade component, not only the main one.
        Assert.NotNull(close.GetComponent<SunstoneArtQualityCameraGradeV3790>());
        Assert.True(wide.allowHDR && wide.allowMSAA);
        // The main camera gets a near plane of 0.035 and a far plane of 380, with HDR and MSAA
        // back on, while the scope camera keeps its 0.01 near plane and its unchanged far plane.
        Assert.Equal(0.035f, wide.nearClipPlane);
        Assert.Equal(380f, wide.farClipPlane);
        Assert.Equal(0.01f, close.nearClipPlane);
        Assert.Equal(1000f, close.farClipPlane);

        // A changed near plane is reset by the next frame, which shows the grading repeats before
        // each cull.
        wide.nearClipPlane = 0.5f;
        EngineHost.Frame();
        Assert.Equal(0.035f, wide.nearClipPlane);
    }

    [Fact]
    public void StreetMarkersActiveOrNotAreMadeInert() {
        // Kerb and sign are plain markers, and sign is made inactive to show that inactive markers
        // are still found; decal is a decal marker.
        SunstoneV3750AssetStreetMarker kerb = Marker("Kerb", false), sign = Marker("Sign", false), decal = Marker("Decal", true);
        sign.gameObject.SetActive(false);
        new GameObject("Street").AddComponent<SunstoneAssetDrivenStreetReplacementRuntimeV3750>();
        // Plain markers lose collisions, physics and animation, and get full shadows and blended
        // probes, even though Marker turned all of these off.
        foreach (SunstoneV3750AssetStreetMarker marker in new[] { kerb, sign }) {
            Assert.False(marker.GetComponent<Collider>().enabled);
            Rigidbody body = marker.GetComponent<Rigidbody>();
            Assert.True(body.isKinematic && !body.detectCollisions && !body.useGravity);
            Assert.False(marker.GetComponent<Animator>().enabled);
            Renderer r = marker.GetComponent<Renderer>();
            Assert.Equal(ShadowCastingMode.On, r.shadowCastingMode);
            Assert.True(r.receiveShadows);
            Assert.Equal(LightProbeUsage.BlendProbes, r.lightProbeUsage);
            Assert.Equal(ReflectionProbeUsage.BlendProbes, r.reflectionProbeUsage);
        }
        // Decal markers go the other way, with no shadows and no probes, even though Marker turned
        // shadow casting on for this one.
        Renderer decalRenderer = decal.GetComponent<Renderer>();
        Assert.Equal(ShadowCastingMode.Off, decalRenderer.shadowCastingMode);
        Assert.False(decalRenderer.receiveShadows);
        Assert.Equal(LightProbeUsage.Off, decalRenderer.lightProbeUsage);
        Assert.Equal(ReflectionProbeUsage.Off, decalRenderer.reflectionProbeUsage);
    }

    /// <summary>
    /// A cube with a collider, rigidbody and animator whose renderer starts with shadows and probes
    /// off, so every asserted value must come from the street runtime.
    /// </summary>
    static SunstoneV3750AssetStreetMarker Marker(string name, bool decal) {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.AddComponent<Rigidbody>();
        go.AddComponent<Animator>();
        Renderer r = go.GetComponent<Renderer>();
        r.shadowCastingMode = ShadowCastingMode.Off;
        r.receiveShadows = false;
        r.lightProbeUsage = LightProbeUsage.Off;
        r.reflectionProbeUsage = ReflectionProbeUsage.Off;
        if (decal) r.shadowCastingMode = ShadowCastingMode.On;
        SunstoneV3750AssetStreetMarker marker = go.AddComponent<SunstoneV3750AssetStreetMarker>();
        marker.Decal = decal;
        return marker;
    }

    /// <summary>
    /// Reads the renderer's current property block; isEmpty on the result shows that no override
    /// was set.
    /// </summary>
    static MaterialPropertyBlock Block(Renderer renderer) {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block;
    }

    /// <summary>
    /// The colour the pass wrote under _Color in the block, not the material's own colour.
    /// </summary>
    static Color Tint(Renderer renderer) => Block(renderer).GetColor("_Color");
}
