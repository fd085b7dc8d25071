/*
 * Drives a rentable tank and its ground clamp through the engine host. A scene with the player two
 * units from a tank lets key presses enter the seat, drive, fire and leave, while circles are
 * charged once per round. Other tests cover refused entry, the round manager's events, and the
 * clamp's settling and speed caps. The seat state read here is static on SunstoneVehicleSeat and
 * SunstoneGameState, which the base constructor clears between tests.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public sealed class VehicleTests : SceneTest {
    /// <summary>
    /// RentableScene sets these, and the test that called it reads them.
    /// </summary>
    GameObject player, weapon;
    Camera playerCamera;
    SunstoneRoundManager rounds;

    /// <summary>
    /// The player, its weapon and camera, a round manager, and a tank renting for 100 circles
    /// at the origin, with the player within reach.
    /// </summary>
    SunstoneTank RentableScene(int circles) {
        // The balance that the 100-per-round rent is taken from.
        CircleAccount.Service.Circles = circles;
        player = new GameObject("Player");
        player.transform.position = new Vector3(2f, 0f, 0f);
        playerCamera = Child(player, "Player Camera").AddComponent<Camera>();
        player.AddComponent<SunstonePlayerController>().playerCamera = playerCamera;
        weapon = Child(player, "Weapon");
        weapon.AddComponent<SunstoneWeapon>();
        rounds = new GameObject("Rounds").AddComponent<SunstoneRoundManager>();
        SunstoneTank tank = Tank("Tank");
        // One frame lets the seat see the nearby player and post its prompt before the test
        // presses anything.
        EngineHost.Frame();
        return tank;
    }

    static SunstoneTank Tank(string name) {
        GameObject go = new GameObject(name);
        SunstoneTank tank = go.AddComponent<SunstoneTank>();
        tank.vehicleName = name;
        tank.circleCostPerRound = 100;
        tank.vehicleCamera = Child(go, "Tank Camera").AddComponent<Camera>();
        return tank;
    }

    /// <summary>
    /// The tank is built inactive so that its rigidbody and its 3 by 2 by 6 hull, whose bottom sits
    /// at the origin, exist before activation starts the clamp.
    /// </summary>
    static SunstoneTankGroundClampV330 ClampedTank(float height) {
        GameObject go = new GameObject("Tank");
        go.SetActive(false);
        go.transform.position = new Vector3(0f, height, 0f);
        go.AddComponent<Rigidbody>();
        BoxCollider hull = go.AddComponent<BoxCollider>();
        hull.size = new Vector3(3f, 2f, 6f);
        hull.center = new Vector3(0f, 1f, 0f);
        SunstoneTankGroundClampV330 clamp = go.AddComponent<SunstoneTankGroundClampV330>();
        go.SetActive(true);
        return clamp;
    }

    [Fact]
    public void SeatPaysOncePerRoundDrivesFiresAndIsLeftOnANewRound() {
        // 250 circles cover two rentals of 100 but not three.
        SunstoneTank tank = RentableScene(250);
        Assert.True(SunstoneVehicleSeat.PromptFresh);
        Assert.Equal("[F] Tank — 100 ◎/раунд", SunstoneVehicleSeat.CurrentPrompt);

        // Entering charges 100 (250 to 150), swaps the player camera for the tank camera and hides
        // the weapon.
        Press(KeyCode.F);
        Assert.Same(tank, SunstoneVehicleSeat.Current);
        Assert.True(SunstoneGameState.InVehicle);
        Assert.Equal(150, CircleAccount.Service.Circles);
        Assert.False(playerCamera.enabled);
        Assert.True(tank.vehicleCamera.enabled);
        Assert.False(weapon.activeSelf);

        // Holding W for half a second moves the tank 3 along z.
        EngineHost.Hold(KeyCode.W, true);
        EngineHost.Play(0.5f);
        EngineHost.Hold(KeyCode.W, false);
        Assert.Equal(3f, tank.transform.position.z, 3);

        SunstoneVehicleSeat fired = null;
        float gravity = 0f;
        // The handler is removed in finally so a failed press cannot leave it attached to the
        // static event for later tests.
        System.Action<SunstoneVehicleSeat, Vector3, Vector3, float> onFired = (seat, start, velocity, g) => { fired = seat; gravity = g; };
        SunstoneVehicleSeat.ProjectileFired += onFired;
        try { Press(KeyCode.Mouse0); } finally { SunstoneVehicleSeat.ProjectileFired -= onFired; }
        Assert.Same(tank, fired);
        Assert.True(gravity < 0f);

        // Leaving restores the player camera and the weapon and clears the in-vehicle flag.
        Press(KeyCode.F);
        Assert.False(tank.Occupied);
        Assert.False(SunstoneGameState.InVehicle);
        Assert.True(playerCamera.enabled);
        Assert.False(tank.vehicleCamera.enabled);
        Assert.True(weapon.activeSelf);

        // Re-entering in the same round is free, so the balance stays at 150.
        Press(KeyCode.F);
        Assert.True(tank.Occupied);
        Assert.Equal(150, CircleAccount.Service.Circles);

        // A new round throws the player out, and entering again charges another 100, from 150 to
        // 50.
        rounds.StartRound();
        Assert.False(tank.Occupied);
        Assert.True(playerCamera.enabled);
        Press(KeyCode.F);
        Assert.True(tank.Occupied);
        Assert.Equal(50, CircleAccount.Service.Circles);
    }

    [Fact]
    public void SeatRefusesShortCirclesAndRemoteOccupantsBeforePaying() {
        // 60 is below the rent of 100, so entry is refused with a notice and nothing is taken.
        SunstoneTank tank = RentableScene(60);
        Press(KeyCode.F);
        Assert.False(tank.Occupied);
        Assert.Equal(60, CircleAccount.Service.Circles);
        Assert.StartsWith("Не хватает серклов", SunstoneVehicleSeat.CurrentNotice);

        CircleAccount.Service.Circles = 500;
        // Even with enough circles, a remote occupant id on the tank blocks entry before any
        // payment.
        tank.remoteOccupantActor = 7;
        Press(KeyCode.F);
        Assert.False(tank.Occupied);
        Assert.Equal(500, CircleAccount.Service.Circles);
        Assert.Equal("Tank: занято другим игроком", SunstoneVehicleSeat.CurrentNotice);
    }

    [Fact]
    public void NoPromptOrEntryWhileGunplayIsLockedOrAnotherSeatIsHeld() {
        SunstoneTank tank = RentableScene(500);
        SunstoneGameState.GunplayLocked = true;
        // The prompt is cleared by hand so that PromptFresh can show no new prompt was posted
        // while gunplay is locked.
        SunstoneVehicleSeat.CurrentPrompt = null;
        Press(KeyCode.F);
        Assert.False(SunstoneVehicleSeat.PromptFresh);
        Assert.False(tank.Occupied);

        SunstoneGameState.GunplayLocked = false;
        // A second tank at x 4 is also in reach of the player at x 2; one press must enter exactly
        // one of them and charge once, from 500 to 400.
        SunstoneTank other = Tank("Other Tank");
        other.transform.position = new Vector3(4f, 0f, 0f);
        EngineHost.Frame();
        Press(KeyCode.F);
        Assert.True(tank.Occupied ^ other.Occupied);
        Assert.Equal(400, CircleAccount.Service.Circles);
        // The next press leaves whichever seat was taken rather than entering the other.
        Press(KeyCode.F);
        Assert.False(tank.Occupied || other.Occupied);
    }

    [Fact]
    public void MatchEndForcesThePlayerOutAndADestroyedSeatDropsTheRoundEvents() {
        SunstoneTank tank = RentableScene(500);
        Press(KeyCode.F);
        rounds.EndMatch();
        Assert.False(tank.Occupied);
        Assert.False(SunstoneGameState.InVehicle);

        // After the tank is destroyed, the round manager's private event fields are read by
        // reflection; a field-like event's backing delegate is null once all handlers are gone, so
        // null shows the seat unsubscribed.
        Object.Destroy(tank.gameObject);
        EngineHost.Frame();
        FieldInfo roundStarted = typeof(SunstoneRoundManager).GetField("RoundStarted", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo matchEnded = typeof(SunstoneRoundManager).GetField("MatchEnded", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Null(roundStarted.GetValue(rounds));
        Assert.Null(matchEnded.GetValue(rounds));
    }

    [Fact]
    public void ClampSnapsFromFarEasesFromNearAndSkipsItsOwnColliders() {
        Ground();
        // Starting 6 above the ground, the tank snaps straight to 0.24 in one frame.
        SunstoneTankGroundClampV330 clamp = ClampedTank(6f);
        EngineHost.Frame();
        Assert.Equal(0.24f, clamp.transform.position.y, 4);

        // From 0.64, only 0.4 above the rest height, it eases instead: one frame at snapSpeed 5
        // brings it down 0.2, to 0.44.
        clamp.snapSpeed = 5f;
        clamp.transform.position = new Vector3(0f, 0.64f, 0f);
        EngineHost.Frame();
        Assert.Equal(0.44f, clamp.transform.position.y, 4);

        // A bridge spanning y 4 to 5 above the tank must not be taken as ground, so the tank stays
        // at 0.24.
        GameObject bridge = new GameObject("Bridge");
        bridge.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
        bridge.transform.position = new Vector3(0f, 4.5f, 0f);
        clamp.transform.position = new Vector3(0f, 0.24f, 0f);
        EngineHost.Frame();
        Assert.Equal(0.24f, clamp.transform.position.y, 4);
    }

    [Fact]
    public void ClampIgnoresTriggersAndCapsVerticalAndAngularSpeed() {
        Ground();
        // A trigger box spanning y 1 to 2 lies between the start height and the ground; settling
        // at 0.24 shows triggers are not treated as ground.
        GameObject trigger = new GameObject("Trigger Volume");
        trigger.AddComponent<BoxCollider>().isTrigger = true;
        trigger.transform.position = new Vector3(0f, 1.5f, 0f);
        SunstoneTankGroundClampV330 clamp = ClampedTank(4f);
        Rigidbody body = clamp.GetComponent<Rigidbody>();
        EngineHost.Frame();
        Assert.Equal(0.24f, clamp.transform.position.y, 4);
        // The clamp also sets the body's mass and its linear and angular drag.
        Assert.Equal(26000f, body.mass);
        Assert.Equal(7.8f, body.drag);
        Assert.Equal(16f, body.angularDrag);

        // Upward speed is capped from 3 to 0.6, pitch and roll spin are cleared, and yaw spin is
        // cut from 2 to 0.65.
        body.velocity = new Vector3(1f, 3f, 0f);
        body.angularVelocity = new Vector3(1f, 2f, -1f);
        EngineHost.Frame();
        Assert.Equal(new Vector3(1f, 0.6f, 0f), body.velocity);
        Assert.Equal(new Vector3(0f, 0.65f, 0f), body.angularVelocity);

        // Only 0.1 above rest, any upward velocity is removed entirely.
        clamp.transform.position = new Vector3(0f, 0.34f, 0f);
        body.velocity = new Vector3(0f, 0.4f, 0f);
        EngineHost.Frame();
        Assert.Equal(0f, body.velocity.y);
    }

    [Fact]
    public void ArtPassMakesTankBodiesHeavyKinematicAndUpright() {
        Ground();
        // A tilted tank 2 above the ground with a child turret that has its own rigidbody, so the
        // pass must handle more than the root body.
        GameObject go = new GameObject("Tank");
        go.transform.position = new Vector3(0f, 2f, 0f);
        go.transform.rotation = Quaternion.Euler(10f, 30f, 5f);
        Rigidbody hull = go.AddComponent<Rigidbody>();
        Rigidbody turret = Child(go, "Turret").AddComponent<Rigidbody>();
        go.AddComponent<SunstoneTank>();
        BootArtPass();
        EngineHost.Frame();
        // Both the hull and the turret bodies become kinematic, with gravity off, a mass of 30000,
        // and pitch and roll locked.
        foreach (Rigidbody body in new[] { hull, turret }) {
            Assert.True(body.isKinematic);
            Assert.False(body.useGravity);
            Assert.Equal(30000f, body.mass);
            Assert.Equal(RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ, body.constraints);
        }
        // Pitch and roll are zeroed while the 30-degree yaw is kept, and the tank is lowered from
        // 2 without dropping below 0.25.
        Vector3 euler = go.transform.eulerAngles;
        Assert.Equal(0f, euler.x, 3);
        Assert.Equal(30f, euler.y, 3);
        Assert.Equal(0f, euler.z, 3);
        Assert.InRange(go.transform.position.y, 0.25f, 1.99f);
    }
}
