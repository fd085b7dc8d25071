using System.Collections.Generic;
using UnityEngine;

public enum SunstoneDifficultyMode { Easy, Normal, Hard }

/// <summary>
/// Counts the rounds of the match. Each StartRound raises the index first, then RoundStarted.
/// </summary>
public sealed class SunstoneRoundManager : MonoBehaviour {
    public int RoundIndex { get; private set; }
    public event System.Action RoundStarted;
    public event System.Action MatchEnded;
    public void StartRound() { RoundIndex++; RoundStarted?.Invoke(); }
    public void EndMatch() { MatchEnded?.Invoke(); }
}

public sealed class SunstoneMatchManager : MonoBehaviour { }

public static class SunstoneMatchInventory {
    /// <summary>
    /// Vehicle name to the round its rent was paid in.
    /// </summary>
    public static readonly Dictionary<string, int> VehiclePaidRound = new Dictionary<string, int>();
}

public static class SunstoneGameState {
    public static bool GunplayLocked;
    public static bool InVehicle;
}

public static class SunstoneInput {
    public static bool GetKey(KeyCode key) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
}

/// <summary>
/// The local player's account: circles and level, kept in PlayerPrefs.
/// </summary>
public sealed class CircleAccount {
    const string CirclesKey = "Sunstone.Circles";
    const string LevelKey = "Sunstone.PlayerLevel";
    public static readonly CircleAccount Service = new CircleAccount();

    public int Circles {
        get => PlayerPrefs.GetInt(CirclesKey, 0);
        set => PlayerPrefs.SetInt(CirclesKey, Mathf.Max(0, value));
    }

    public int PlayerLevel {
        get => Mathf.Max(1, PlayerPrefs.GetInt(LevelKey, 1));
        set => PlayerPrefs.SetInt(LevelKey, Mathf.Max(1, value));
    }

    /// <summary>
    /// Takes the circles and returns true, or takes nothing and returns false when the balance is
    /// short.
    /// </summary>
    public bool TrySpendCircles(int amount, string reason) {
        if (Circles < amount) return false;
        Circles -= amount;
        return true;
    }
}
