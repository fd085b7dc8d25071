/*
 * Base for a player-enterable vehicle seat; subclasses supply the enter, exit and per-frame
 * control hooks. The static Current marks the one seat the local player holds, and static prompt
 * and notice strings carry UI text for other readers. Each frame, the occupied seat exits on F or
 * runs ControlUpdate. A free seat near the player shows a prompt and enters on F, first charging
 * its per-round rent. Round start and match end force an exit through events subscribed in Start.
 */
using UnityEngine;

public abstract class SunstoneVehicleSeat : MonoBehaviour {
    public int circleCostPerRound;
    public Camera vehicleCamera;
    public string vehicleName = "Техника";
    public float interactRadius = 3.2f;
    public static string CurrentPrompt;
    public static float CurrentPromptTime;
    public static string CurrentNotice;
    public static float NoticeTime;
    /// <summary>
    /// Frame stamps shared by all seats: one limits the notice countdown to a single step per
    /// frame, the other marks the frame in which F caused an exit.
    /// </summary>
    static int noticeFrame = -1, exitFrame = -1;
    public static void SetPrompt(string text) { CurrentPrompt = text; CurrentPromptTime = Time.time; }
    /// <summary>
    /// A prompt stays fresh for 0.12 s after its last SetPrompt. Seats re-set it only while in
    /// range, so it fades soon after the player leaves.
    /// </summary>
    public static bool PromptFresh => !string.IsNullOrEmpty(CurrentPrompt) && Time.time - CurrentPromptTime < 0.12f;
    /// <summary>
    /// Nonzero marks a remote occupant, and TryEnter then refuses entry before any payment.
    /// </summary>
    [System.NonSerialized] public int remoteOccupantActor;
    public static event System.Action<SunstoneVehicleSeat, Vector3, Vector3, float> ProjectileFired;
    protected void NotifyProjectile(Vector3 start, Vector3 velocity, float gravity) => ProjectileFired?.Invoke(this, start, velocity, gravity);
    protected Transform player;
    protected SunstonePlayerController playerController;
    protected SunstoneWeapon playerWeapon;
    protected Camera playerCamera;
    protected SunstoneMatchManager matchManager;
    protected SunstoneRoundManager rounds;

    protected abstract void OnEnterSeat();
    protected abstract void OnExitSeat();
    protected abstract void ControlUpdate();

    public static SunstoneVehicleSeat Current { get; private set; }
    public bool Occupied => Current == this;
    public event System.Action<bool> OccupancyChanged;

    protected virtual void Start() {
        playerController = FindAnyObjectByType<SunstonePlayerController>();
        player = playerController ? playerController.transform : null;
        playerWeapon = FindAnyObjectByType<SunstoneWeapon>();
        playerCamera = playerController ? playerController.playerCamera : null;
        matchManager = FindAnyObjectByType<SunstoneMatchManager>();
        rounds = FindAnyObjectByType<SunstoneRoundManager>();
        // Unsubscribed in OnDestroy. Exit ignores empty seats, so a forced exit is harmless for
        // them.
        if (rounds) { rounds.RoundStarted += ForceExit; rounds.MatchEnded += ForceExit; }
        // The vehicle camera stays off until the seat is entered.
        if (vehicleCamera) vehicleCamera.enabled = false;
    }
    protected virtual void OnDestroy() { if (rounds) { rounds.RoundStarted -= ForceExit; rounds.MatchEnded -= ForceExit; } }

    protected virtual void Update() {
        // The first seat to update in a frame counts NoticeTime down, so the notice lasts 2.5 s
        // however many seats the scene holds.
        if (noticeFrame != Time.frameCount) { noticeFrame = Time.frameCount; NoticeTime = Mathf.Max(0f, NoticeTime - Time.deltaTime); }
        if (Occupied) {
            // Recording the exit frame makes other seats skip this frame, as the check below
            // requires.
            if (SunstoneInput.GetKeyDown(KeyCode.F)) { exitFrame = Time.frameCount; Exit(); return; }
            ControlUpdate();
            return;
        }
        // Empty seats do nothing while another seat is occupied or was left with F this frame, so
        // the F that enters or leaves one seat cannot also enter a nearby one.
        if (Current != null || exitFrame == Time.frameCount || player == null || SunstoneGameState.GunplayLocked) return;
        if (Vector3.Distance(player.position, transform.position) <= interactRadius) {
            string pay = circleCostPerRound > 0 ? $" — {circleCostPerRound} ◎/раунд" : "";
            SetPrompt("[F] " + vehicleName + pay);
            if (SunstoneInput.GetKeyDown(KeyCode.F)) TryEnter();
        }
    }

    void TryEnter() {
        if (remoteOccupantActor != 0) { Notice(vehicleName + ": занято другим игроком"); return; }
        // v3.73.7: аренда — списание сразу при входе, за раунд списывается один раз
        if (circleCostPerRound > 0 && rounds) {
            string key = vehicleName;
            // Rent is keyed by vehicleName and stores the last paid round index, so a charge
            // happens only when the stored round differs from the current one. Paid in round 3,
            // re-entry in round 3 is free and round 4 charges again. Seats sharing a name share
            // one payment, and without a round manager nothing is charged.
            if (!SunstoneMatchInventory.VehiclePaidRound.TryGetValue(key, out int paid) || paid != rounds.RoundIndex) {
                if (!CircleAccount.Service.TrySpendCircles(circleCostPerRound, vehicleName)) {
                    Notice($"Не хватает серклов: нужно {circleCostPerRound} ◎"); return;
                }
                // Recorded only after a successful spend, so a failed payment leaves the round
                // unpaid.
                SunstoneMatchInventory.VehiclePaidRound[key] = rounds.RoundIndex;
                Notice($"{vehicleName}: оплачено {circleCostPerRound} ◎ (раунд {rounds.RoundIndex})");
            }
        }
        // Current is set before OnEnterSeat, so Occupied is already true inside the hook.
        Current = this;
        SunstoneGameState.InVehicle = true;
        if (playerCamera) playerCamera.enabled = false;
        if (vehicleCamera) vehicleCamera.enabled = true;
        OnEnterSeat();
        OccupancyChanged?.Invoke(true);
    }

    protected void Exit() {
        if (!Occupied) return;
        // Current is cleared before OnExitSeat, so Occupied is false inside the hook.
        Current = null;
        SunstoneGameState.InVehicle = false;
        if (playerCamera) playerCamera.enabled = true;
        if (vehicleCamera) vehicleCamera.enabled = false;
        OnExitSeat();
        OccupancyChanged?.Invoke(false);
    }

    public void ForceExit() => Exit();

    /// <summary>
    /// Each new notice restarts the 2.5 s countdown that Update runs down.
    /// </summary>
    protected static void Notice(string text) { CurrentNotice = text; NoticeTime = 2.5f; }
}
