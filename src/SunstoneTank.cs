/*
 * Drives the tank from keys in ControlUpdate and reports each shell through NotifyProjectile with
 * its muzzle point, velocity and gravity. Entering the seat hides the player's weapon. Leaving
 * shows it again and moves the player to exitOffset turned by the tank's rotation, 2.6 m to its
 * right.
 */
using UnityEngine;

/// <summary>
/// The rentable tank: W/S drive, A/D turn, the left mouse button fires a shell.
/// </summary>
public sealed class SunstoneTank : SunstoneVehicleSeat {
    public float groundOffset = 0.24f;
    public float driveSpeed = 6f;
    public float turnSpeed = 40f;
    public float shellSpeed = 140f;
    public float shellGravity = -9.81f;
    public Vector3 muzzleOffset = new Vector3(0f, 1.7f, 3.4f);
    public Vector3 exitOffset = new Vector3(2.6f, 0f, 0f);

    protected override void ControlUpdate() {
        float drive = (SunstoneInput.GetKey(KeyCode.W) ? 1f : 0f) - (SunstoneInput.GetKey(KeyCode.S) ? 1f : 0f);
        float turn = (SunstoneInput.GetKey(KeyCode.D) ? 1f : 0f) - (SunstoneInput.GetKey(KeyCode.A) ? 1f : 0f);
        // The yaw is multiplied on the left, so the tank turns about world up. At 40°/s and 0.02 s
        // frames, each frame adds 0.8°.
        transform.rotation = Quaternion.Euler(0f, turn * turnSpeed * Time.deltaTime, 0f) * transform.rotation;
        transform.position += transform.forward * (drive * driveSpeed * Time.deltaTime);
        if (SunstoneInput.GetKeyDown(KeyCode.Mouse0)) NotifyProjectile(transform.TransformPoint(muzzleOffset), transform.forward * shellSpeed, shellGravity);
    }

    protected override void OnEnterSeat() {
        if (playerWeapon) playerWeapon.gameObject.SetActive(false);
    }

    protected override void OnExitSeat() {
        if (playerWeapon) playerWeapon.gameObject.SetActive(true);
        if (player) player.position = transform.position + transform.rotation * exitOffset;
    }
}
