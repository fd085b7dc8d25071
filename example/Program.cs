/*
 * Builds a small scene in code, drives it frame by frame through EngineHost and prints numbered
 * lines that read each script's effect back from object state. Main first fixes the number format
 * and the random seed, runs the load hooks twice, and seeds the account and a rifle skin in
 * PlayerPrefs. It then creates the ground, player, tank, round and match managers, a bot, a lamp
 * and three street markers before any frame plays. After that it takes turns playing time,
 * pressing or holding keys, and printing. The printout numbers group checks by topic, so they do
 * not run in order. The static helpers build child objects and read state back for the printouts.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: plays Unity's part through the engine stand-in. It boots the scripts' load hooks,
/// builds one small scene as the game's scene would hold it, plays frames with input and prints
/// what each job did, read from the objects' state.
/// </summary>
static class Program {
    /// <summary>
    /// Kept in a static so GroundTop can read it after Main has built it; the box is 1 m tall and
    /// centred at y -0.5, so its top lies at y 0.
    /// </summary>
    static GameObject ground;

    static void Main() {
        // Invariant culture makes every printed float use a dot for decimals, whatever the
        // machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Seeding before any script runs makes each Random draw repeat from run to run, and with
        // it every printed result that depends on one.
        UnityEngine.Random.InitState(3790);
        EngineHost.Boot(typeof(SunstoneArtQualityRuntimeV3790).Assembly);
        // The second boot runs each load hook again; the first printout counts the runtime objects
        // after both boots, which shows whether a repeated hook makes a second one.
        EngineHost.Boot(typeof(SunstoneArtQualityRuntimeV3790).Assembly);
        // Set before any frame plays: 300 circles cover two 120-circle tank rents (240) but not
        // three (360), and level 6 is the level the difficulty printout reports.
        CircleAccount.Service.Circles = 300;
        CircleAccount.Service.PlayerLevel = 6;
        // Writes skin 2 under the key GetSkin reads for "Rifle", so the weapon polish printout
        // reports that skin.
        PlayerPrefs.SetInt(SunstoneWeaponSkinState.PrefPrefix + "Rifle", 2);

        ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);

        GameObject player = new GameObject("Player");
        player.transform.position = new Vector3(0f, 0f, -12f);
        Camera playerCamera = Child(player, "Player Camera").AddComponent<Camera>();
        playerCamera.farClipPlane = 250f;
        player.AddComponent<SunstonePlayerController>().playerCamera = playerCamera;
        player.AddComponent<SunstonePlayerHealth>();
        GameObject weaponObject = Child(player, "Weapon");
        SunstoneWeapon weapon = weaponObject.AddComponent<SunstoneWeapon>();
        weapon.CurrentWeaponName = "Rifle";
        Child(weaponObject, "Imported Weapon Library");
        GameObject viewModel = Child(weaponObject, "View Model");
        GameObject imported = Child(weaponObject, "Rifle_001 ViewWeapon");
        Renderer stock = Part(imported, "Wood Stock"), magazine = Part(imported, "Magazine"), receiver = Part(imported, "Receiver");
        Renderer muzzle = Part(imported, "Muzzle Flash");

        GameObject tankObject = new GameObject("Tank");
        // Building the tank inactive holds back its components' Awake until SetActive(true), after
        // the collider, body, name, cost and camera are set.
        tankObject.SetActive(false);
        tankObject.transform.position = new Vector3(0f, 3f, 0f);
        // Starting with 6° pitch and -4° roll gives the hull a tilt; the stabilising printout
        // reads the rotation it ends with.
        tankObject.transform.rotation = Quaternion.Euler(6f, 0f, -4f);
        tankObject.AddComponent<Rigidbody>();
        BoxCollider hull = tankObject.AddComponent<BoxCollider>();
        hull.size = new Vector3(3.2f, 2f, 6.4f);
        hull.center = new Vector3(0f, 1f, 0f);
        tankObject.AddComponent<SunstoneTankGroundClampV330>();
        SunstoneTank tank = tankObject.AddComponent<SunstoneTank>();
        tank.vehicleName = "Tank";
        tank.circleCostPerRound = 120;
        tank.vehicleCamera = Child(tankObject, "Tank Camera").AddComponent<Camera>();
        tankObject.SetActive(true);
        SunstoneRoundManager rounds = new GameObject("Rounds").AddComponent<SunstoneRoundManager>();
        new GameObject("Match").AddComponent<SunstoneMatchManager>();

        GameObject bot = new GameObject("Bot 1");
        bot.transform.position = new Vector3(9f, 0f, 6f);
        BoxCollider botCollider = bot.AddComponent<BoxCollider>();
        // Centred 1.1 m up with a height of 2.2, the collider spans from the bot's feet at y 0 to
        // 2.2 m.
        botCollider.size = new Vector3(0.6f, 2.2f, 0.6f);
        botCollider.center = new Vector3(0f, 1.1f, 0f);
        DamageableTarget target = bot.AddComponent<DamageableTarget>();
        bot.AddComponent<SunstoneEnemyShooter>();
        GameObject visualRoot = Child(bot, "Bot Visual Root");
        Renderer body = Part(visualRoot, "Body");
        body.transform.localPosition = new Vector3(0f, 0.9f, 0f);
        body.transform.localScale = new Vector3(0.5f, 1.8f, 0.3f);

        Renderer lamp = Part(new GameObject("Street Lamp"), "Lamp Post");
        // The lamp uses the URP Lit shader with its colour in _BaseColor; the third printout shows
        // the shader and colour the material has after the first second.
        lamp.sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Lamp URP" };
        lamp.sharedMaterial.SetColor("_BaseColor", new Color(0.8f, 0.3f, 0.2f));

        // Three markers at one spot: a kerb with a rigidbody and an animator, a road decal quad,
        // and a sign made inactive. MarkerState reports what each ends with.
        SunstoneV3750AssetStreetMarker kerb = Marker("Marker Kerb", PrimitiveType.Cube, false);
        kerb.gameObject.AddComponent<Rigidbody>();
        kerb.gameObject.AddComponent<Animator>();
        SunstoneV3750AssetStreetMarker decal = Marker("Marker Road Decal", PrimitiveType.Quad, true);
        SunstoneV3750AssetStreetMarker hidden = Marker("Marker Sign", PrimitiveType.Cube, false);
        hidden.gameObject.SetActive(false);
        new GameObject("Street Replacement").AddComponent<SunstoneAssetDrivenStreetReplacementRuntimeV3750>();

        int shells = 0;
        Vector3 shellVelocity = Vector3.zero;
        // Subscribed before any input so that every shell fired is counted; only the last shell's
        // velocity is kept.
        SunstoneVehicleSeat.ProjectileFired += (seat, start, velocity, gravity) => { shells++; shellVelocity = velocity; };
        // One second is 50 frames of 0.02 s.
        EngineHost.Play(1f);

        Console.WriteLine($"1 art pass start-up: {Count("Sunstone Art Quality Runtime v3.79.0")} runtime object after two boots");
        Console.WriteLine($"2 quality floors: texture limit {QualitySettings.masterTextureLimit}, anisotropy {QualitySettings.anisotropicFiltering}, AA {QualitySettings.antiAliasing}, shadows {QualitySettings.shadowDistance} m in {QualitySettings.shadowCascades} cascades, LOD bias {QualitySettings.lodBias}, vSync {QualitySettings.vSyncCount}");
        Console.WriteLine($"3 broken material repair: lamp now on '{lamp.sharedMaterial.shader.name}', colour {lamp.sharedMaterial.color}");
        Console.WriteLine($"4 weapon polish (skin {SunstoneWeaponSkinState.GetSkin("Rifle")}): stock {BlockColor(stock)}, magazine {BlockColor(magazine)}, receiver {BlockColor(receiver)}, muzzle flash {BlockColor(muzzle)}");
        // Read before the name changes, since the following 40 frames can switch the view for the
        // new weapon.
        string rifleView = $"library active {weaponObject.transform.Find("Imported Weapon Library").gameObject.activeSelf}, View Model for Rifle {viewModel.activeSelf}";
        weapon.CurrentWeaponName = "DMR Rifle";
        EngineHost.Play(0.8f);
        Console.WriteLine($"5 weapon view stack: {rifleView}, for DMR Rifle {viewModel.activeSelf}");
        Console.WriteLine($"8 camera grade: player camera near {playerCamera.nearClipPlane} far {playerCamera.farClipPlane} HDR {playerCamera.allowHDR} MSAA {playerCamera.allowMSAA}; graded cameras {UnityEngine.Object.FindObjectsByType<SunstoneArtQualityCameraGradeV3790>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length}");
        Console.WriteLine($"9 street markers: {MarkerState(kerb)}; {MarkerState(decal)}; inactive {MarkerState(hidden)}");

        // Puts the player 2.5 m along world x from the tank, and one frame lets the seat refresh
        // its prompt.
        player.transform.position = tank.transform.position + new Vector3(2.5f, 0f, 0f);
        EngineHost.Frame();
        Console.WriteLine($"11 vehicle seat walk-up: prompt '{(SunstoneVehicleSeat.PromptFresh ? SunstoneVehicleSeat.CurrentPrompt : "")}'");
        Press(KeyCode.F);
        Console.WriteLine($"11 F in: in vehicle {SunstoneGameState.InVehicle}, circles {CircleAccount.Service.Circles}, notice '{SunstoneVehicleSeat.CurrentNotice}', player camera {playerCamera.enabled}, tank camera {tank.vehicleCamera.enabled}, weapon shown {weaponObject.activeSelf}");
        Vector3 before = tank.transform.position;
        // W is held for 50 frames. At driveSpeed 6 each frame drives 0.12 m, so drive alone would
        // give 6 m; the printed distance is what the hull really moved.
        EngineHost.Hold(KeyCode.W, true);
        EngineHost.Play(1f);
        EngineHost.Hold(KeyCode.W, false);
        Press(KeyCode.Mouse0);
        Console.WriteLine($"11 W for 1 s: tank moved {Vector3.Distance(before, tank.transform.position):F2} m; fire: {shells} shell(s) at {shellVelocity}");
        // The string is built at once, so it shows the state after leaving and before F is pressed
        // again.
        Press(KeyCode.F);
        string outLine = $"in vehicle {SunstoneGameState.InVehicle}, player at {player.transform.position}";
        // A second entry in the same round; the printed circles show whether it was charged again.
        Press(KeyCode.F);
        Console.WriteLine($"11 F out: {outLine}; F in again in round {rounds.RoundIndex}: in vehicle {SunstoneGameState.InVehicle}, circles {CircleAccount.Service.Circles}");
        // No frame passes between the new round and the capture below, so it shows the state
        // straight after StartRound.
        rounds.StartRound();
        string forced = $"in vehicle {SunstoneGameState.InVehicle}, player camera {playerCamera.enabled}";
        Press(KeyCode.F);
        Console.WriteLine($"11 new round {rounds.RoundIndex}: forced out ({forced}); F in: circles {CircleAccount.Service.Circles}, notice '{SunstoneVehicleSeat.CurrentNotice}'");
        Press(KeyCode.F);
        Console.WriteLine($"11 F out: in vehicle {SunstoneGameState.InVehicle}, weapon shown {weaponObject.activeSelf}");

        EngineHost.Play(1f);
        Rigidbody tankBody = tankObject.GetComponent<Rigidbody>();
        Console.WriteLine($"7 tank stabilising: kinematic {tankBody.isKinematic}, mass {tankBody.mass}, frozen {tankBody.constraints}, rotation {tank.transform.eulerAngles}");
        // Height is the tank origin's y minus the ground top, so 0 means its origin rests on the
        // slab.
        Console.WriteLine($"10 tank ground clamp: height over ground {tank.transform.position.y - GroundTop():F3}, damping {tankBody.drag}/{tankBody.angularDrag}, spin cap {tankBody.maxAngularVelocity}");

        // 150 damage against the starting 100 health leaves -50, so this one hit kills the bot and
        // drops loot, with the player as the source.
        target.ApplyDamage(150f, player);
        SunstoneLootPickup[] loot = UnityEngine.Object.FindObjectsByType<SunstoneLootPickup>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        Console.WriteLine($"12 loot drop: bot alive {target.IsAlive}, {loot.Length} pickup(s): {string.Join(", ", loot.Select(p => $"{p.kind} {p.transform.position.y - GroundTop():F3} above ground"))}");
        EngineHost.Play(1f);
        Console.WriteLine($"6 corpse grounding: visual bottom {body.bounds.min.y - GroundTop():F3} above ground, roll {visualRoot.transform.eulerAngles.z:F0}");
        // Counting the second before, 22.5 s of frames pass after the drop before the pickups are
        // counted again.
        EngineHost.Play(21.5f);
        Console.WriteLine($"12 loot after 22 s: {UnityEngine.Object.FindObjectsByType<SunstoneLootPickup>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length} pickup(s)");

        // One impact on the bot's collider facing -z, then one on each of three cube props that
        // differ only by name.
        SunstoneImpactFx.Spawn(new Vector3(9f, 1.2f, 5.7f), new Vector3(0f, 0f, -1f), botCollider);
        foreach (string name in new[] { "Metal Barrel", "Wooden Crate", "Sand Pile" }) {
            GameObject prop = GameObject.CreatePrimitive(PrimitiveType.Cube);
            prop.name = name;
            prop.transform.position = new Vector3(-6f, 0.5f, 4f);
            SunstoneImpactFx.Spawn(new Vector3(-6f, 1f, 4f), Vector3.up, prop.GetComponent<Collider>());
        }
        SunstoneImpactFx.SpawnMuzzleSmoke(tank.transform.TransformPoint(tank.muzzleOffset), tank.transform.forward);
        string[] effects = { "Bullet Impact Decal", "Impact Dust Mote", "Impact Spark Line", "Hit Blood Mist", "Muzzle Smoke Puff" };
        // Counted at once, then again after 3.2 s (160 frames) to see how many effects remain.
        string alive = string.Join(", ", effects.Select(e => $"{Count(e)} {e}"));
        EngineHost.Play(3.2f);
        Console.WriteLine($"13 impact and muzzle effects: {alive}; after 3.2 s: {effects.Sum(Count)} left");

        foreach (SunstoneDifficultyMode mode in Enum.GetValues<SunstoneDifficultyMode>()) {
            SunstoneDifficulty.CurrentMode = mode;
            SunstoneDifficultyStats s = SunstoneDifficulty.ResolveForCurrentPlayer();
            Console.WriteLine($"14 difficulty {SunstoneDifficulty.Label(SunstoneDifficulty.CurrentMode)} at level {CircleAccount.Service.PlayerLevel}: reaction {s.reactionTime:F3}, aim error {s.aimError:F2}, fire interval {s.fireInterval:F3}, bot HP {s.botHP}, aggression {s.aggression:F3}");
        }
    }

    /// <summary>
    /// worldPositionStays false leaves the child's local pose at its defaults, so it starts at the
    /// parent's position and rotation.
    /// </summary>
    static GameObject Child(GameObject parent, string name) {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// A new material for each part, named after it, so no two parts share one.
    /// </summary>
    static Renderer Part(GameObject parent, string name) {
        MeshRenderer renderer = Child(parent, name).AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
        return renderer;
    }

    static SunstoneV3750AssetStreetMarker Marker(string name, PrimitiveType shape, bool isDecal) {
        GameObject go = GameObject.CreatePrimitive(shape);
        go.name = name;
        go.transform.position = new Vector3(-20f, 0.5f, 0f);
        SunstoneV3750AssetStreetMarker marker = go.AddComponent<SunstoneV3750AssetStreetMarker>();
        marker.Decal = isDecal;
        return marker;
    }

    /// <summary>
    /// The rigidbody and animator details are printed only when the marker has those components,
    /// since a missing one converts to false.
    /// </summary>
    static string MarkerState(SunstoneV3750AssetStreetMarker marker) {
        Renderer r = marker.GetComponent<Renderer>();
        Rigidbody body = marker.GetComponent<Rigidbody>();
        Animator animator = marker.GetComponent<Animator>();
        return $"{marker.name} collider {marker.GetComponent<Collider>().enabled}"
            + (body ? $", body kinematic {body.isKinematic} collisions {body.detectCollisions}" : "")
            + (animator ? $", animator {animator.enabled}" : "")
            + $", shadows {r.shadowCastingMode}/{r.receiveShadows}, probes {r.lightProbeUsage}/{r.reflectionProbeUsage}";
    }

    /// <summary>
    /// Pressed keys are cleared at the end of Frame, so the key counts as down for exactly this one
    /// frame.
    /// </summary>
    static void Press(KeyCode key) {
        EngineHost.Press(key);
        EngineHost.Frame();
    }

    /// <summary>
    /// An empty block means no script set a property block on the renderer; otherwise its _Color is
    /// printed.
    /// </summary>
    static string BlockColor(Renderer renderer) {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block.isEmpty ? "untouched" : block.GetColor("_Color").ToString();
    }

    static float GroundTop() => ground.transform.position.y + 0.5f;

    /// <summary>
    /// Counts every object with exactly this name, inactive ones included.
    /// </summary>
    static int Count(string name) =>
        UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Count(t => t.name == name);
}
