/*
 * Holds three sets of bot tuning values and turns the stored difficulty mode plus the player's
 * level into the stats for a match. The chosen mode lives in PlayerPrefs. ResolveForCurrentPlayer
 * reads that mode and the account level, then hands both to Resolve. Resolve scales the mode's
 * defaults by level and then caps Easy and Normal at the next mode's defaults. DifficultyProfile
 * is an asset whose fields start as copies of the same static defaults, but Resolve reads only
 * those static defaults.
 */
using UnityEngine;

/// Difficulty is a three-way player choice, scaled by the level of the
/// player. This keeps level 1 fair and makes veterans/commanders
/// tougher instead of only inflating health.
/// v3.79.0: Easy/Normal/Hard differ meaningfully in enemy perception and
/// accuracy while each player level adds a small, auditable challenge bonus.
[CreateAssetMenu(menuName = "Sunstone/Difficulty Profile", fileName = "DifficultyProfile")]
public sealed class DifficultyProfile : ScriptableObject {
    /// <summary>
    /// The struct is copied by value, so inspector edits to these fields change only this asset's
    /// copies and never the static defaults.
    /// </summary>
    public SunstoneDifficultyStats easy = SunstoneDifficulty.DefaultEasy;
    public SunstoneDifficultyStats normal = SunstoneDifficulty.DefaultNormal;
    public SunstoneDifficultyStats hard = SunstoneDifficulty.DefaultHard;
}

/// <summary>
/// Serializable so the three stat blocks of a DifficultyProfile asset show and save in the
/// inspector.
/// </summary>
[System.Serializable]
public struct SunstoneDifficultyStats {
    public float reactionTime;
    public float aimError;
    public float fireInterval;
    public int botHP;
    public float aggression;
    public SunstoneDifficultyStats(float reactionTime, float aimError, float fireInterval, int botHP, float aggression) {
        this.reactionTime = reactionTime; this.aimError = aimError; this.fireInterval = fireInterval;
        this.botHP = botHP; this.aggression = aggression;
    }
}

public static class SunstoneDifficulty {
    public const string PrefKey = "Sunstone.Difficulty";
    /// <summary>
    /// From Easy to Hard, reaction time, aim error and fire interval fall, while HP and aggression
    /// rise. The caps in Resolve depend on this ordering.
    /// </summary>
    public static readonly SunstoneDifficultyStats DefaultEasy = new SunstoneDifficultyStats(0.55f, 7f, 0.35f, 70, 0.4f);
    public static readonly SunstoneDifficultyStats DefaultNormal = new SunstoneDifficultyStats(0.35f, 3.5f, 0.22f, 100, 0.7f);
    public static readonly SunstoneDifficultyStats DefaultHard = new SunstoneDifficultyStats(0.18f, 1.5f, 0.14f, 130, 0.95f);

    public static SunstoneDifficultyMode CurrentMode {
        // A missing key reads as Normal. Any stored int is clamped into 0..2 before the cast, so a
        // stored 7 reads as 2 and a stored -1 reads as 0.
        get => (SunstoneDifficultyMode)Mathf.Clamp(PlayerPrefs.GetInt(PrefKey, (int)SunstoneDifficultyMode.Normal), 0, 2);
        set => PlayerPrefs.SetInt(PrefKey, Mathf.Clamp((int)value, 0, 2));
    }

    public static SunstoneDifficultyStats ResolveForCurrentPlayer() {
        int level = 1;
        // Any exception while reading the account level falls back to level 1, and levels below 1
        // are raised to 1, so a stats block is always returned.
        try { level = Mathf.Max(1, CircleAccount.Service.PlayerLevel); }
        catch { level = 1; }
        return Resolve(CurrentMode, level);
    }

    public static SunstoneDifficultyStats Resolve(SunstoneDifficultyMode mode, int playerLevel) {
        SunstoneDifficultyStats stats = Base(mode);
        // Counts levels above 1. Level 1 or below gives step 0, which returns the unscaled
        // defaults.
        int step = Mathf.Max(0, playerLevel - 1);
        // Higher level means better enemy reactions/aim and slightly more HP; Easy and
        // Normal are then capped so they never get harder than the next mode's defaults.
        stats.reactionTime *= Mathf.Pow(0.97f, step);
        stats.aimError *= Mathf.Pow(0.96f, step);
        stats.fireInterval *= Mathf.Pow(0.985f, step);
        // Worked example for Normal at level 11 (step 10): reaction 0.35*0.97^10 ≈ 0.258, aim
        // 3.5*0.96^10 ≈ 2.33, fire interval 0.22*0.985^10 ≈ 0.189, HP round(100*1.05^10) = 163,
        // aggression 0.7+0.15 = 0.85. The Normal cap then lowers HP to 130.
        stats.botHP = Mathf.RoundToInt(stats.botHP * Mathf.Pow(1.05f, step));
        stats.aggression = Mathf.Clamp01(stats.aggression + step * 0.015f);

        // Hard has no case, so only the aggression clamp bounds it. For example, Hard at step 10
        // reaches round(130*1.6289) = 212 HP. Easy at step 20 has reaction 0.55*0.97^20 ≈ 0.30,
        // which is raised back to Normal's 0.35.
        switch (mode) {
        case SunstoneDifficultyMode.Easy:
            stats.reactionTime = Mathf.Max(stats.reactionTime, DefaultNormal.reactionTime);
            stats.aimError = Mathf.Max(stats.aimError, DefaultNormal.aimError);
            stats.fireInterval = Mathf.Max(stats.fireInterval, DefaultNormal.fireInterval);
            stats.botHP = Mathf.Min(stats.botHP, DefaultNormal.botHP);
            stats.aggression = Mathf.Min(stats.aggression, DefaultNormal.aggression);
            break;
        case SunstoneDifficultyMode.Normal:
            stats.reactionTime = Mathf.Max(stats.reactionTime, DefaultHard.reactionTime);
            stats.aimError = Mathf.Max(stats.aimError, DefaultHard.aimError);
            stats.fireInterval = Mathf.Max(stats.fireInterval, DefaultHard.fireInterval);
            stats.botHP = Mathf.Min(stats.botHP, DefaultHard.botHP);
            stats.aggression = Mathf.Min(stats.aggression, DefaultHard.aggression);
            break;
        }
        return stats;
    }

    /// <summary>
    /// Display label per mode. Any value other than Easy or Hard gets the Normal label.
    /// </summary>
    public static string Label(SunstoneDifficultyMode mode) => mode switch {
        SunstoneDifficultyMode.Easy => "ЛЕГКО",
        SunstoneDifficultyMode.Hard => "ТЯЖЕЛО",
        _ => "СРЕДНЕ",
    };

    /// <summary>
    /// Any value other than Easy or Hard resolves to the Normal defaults.
    /// </summary>
    static SunstoneDifficultyStats Base(SunstoneDifficultyMode mode) => mode switch {
        SunstoneDifficultyMode.Easy => DefaultEasy,
        SunstoneDifficultyMode.Hard => DefaultHard,
        _ => DefaultNormal,
    };
}
