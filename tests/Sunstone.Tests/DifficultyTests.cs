/*
 * Checks that difficulty stats come from a mode and a player level, that higher levels scale them
 * with Easy and Normal held at the next mode's base values, and that the stored mode is clamped,
 * written back as an index and given one label per mode.
 */
using UnityEngine;
using Xunit;

public sealed class DifficultyTests : SceneTest {
    [Fact]
    public void LevelOneGivesTheBaseStatsOfEachMode() {
        SunstoneDifficultyStats easy = SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Easy, 1);
        Assert.Equal(SunstoneDifficulty.DefaultEasy.reactionTime, easy.reactionTime);
        Assert.Equal(SunstoneDifficulty.DefaultEasy.botHP, easy.botHP);
        Assert.Equal(SunstoneDifficulty.DefaultHard.aimError, SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Hard, 1).aimError);
    }

    [Fact]
    public void HigherLevelsScaleAndEasyAndNormalAreCappedByTheNextMode() {
        SunstoneDifficultyStats normal = SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Normal, 11);
        Assert.Equal(2.33f, normal.aimError, 2);
        Assert.Equal(0.258f, normal.reactionTime, 3);
        Assert.Equal(SunstoneDifficulty.DefaultHard.botHP, normal.botHP);
        Assert.Equal(0.85f, normal.aggression, 4);
        Assert.Equal(SunstoneDifficulty.DefaultHard.aggression, SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Normal, 30).aggression);

        SunstoneDifficultyStats easy = SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Easy, 40);
        Assert.Equal(SunstoneDifficulty.DefaultNormal.reactionTime, easy.reactionTime);
        Assert.Equal(SunstoneDifficulty.DefaultNormal.botHP, easy.botHP);

        SunstoneDifficultyStats hard = SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Hard, 11);
        // Hard at level 11 is ten steps above level one, so 130 × 1.05^10 ≈ 211.76 rounds to 212
        // hit points.
        Assert.Equal(Mathf.RoundToInt(130 * Mathf.Pow(1.05f, 10)), hard.botHP);
        Assert.Equal(1f, SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Hard, 20).aggression);
    }

    [Fact]
    public void StoredModeIsClampedAndLabelled() {
        // Expects Normal when nothing is stored; the stored values 9 and -4 are then read back
        // clamped to Hard and Easy.
        Assert.Equal(SunstoneDifficultyMode.Normal, SunstoneDifficulty.CurrentMode);
        PlayerPrefs.SetInt(SunstoneDifficulty.PrefKey, 9);
        Assert.Equal(SunstoneDifficultyMode.Hard, SunstoneDifficulty.CurrentMode);
        PlayerPrefs.SetInt(SunstoneDifficulty.PrefKey, -4);
        Assert.Equal(SunstoneDifficultyMode.Easy, SunstoneDifficulty.CurrentMode);
        // An out-of-range mode is clamped before it is stored, so 5 is written as 2, the index
        // that reads back as Hard.
        SunstoneDifficulty.CurrentMode = (SunstoneDifficultyMode)5;
        Assert.Equal(2, PlayerPrefs.GetInt(SunstoneDifficulty.PrefKey, 0));
        Assert.Equal("ЛЕГКО", SunstoneDifficulty.Label(SunstoneDifficultyMode.Easy));
        Assert.Equal("СРЕДНЕ", SunstoneDifficulty.Label(SunstoneDifficultyMode.Normal));
        Assert.Equal("ТЯЖЕЛО", SunstoneDifficulty.Label(SunstoneDifficultyMode.Hard));
    }

    [Fact]
    public void CurrentPlayerIsResolvedAtTheAccountsLevel() {
        SunstoneDifficulty.CurrentMode = SunstoneDifficultyMode.Hard;
        CircleAccount.Service.PlayerLevel = 6;
        SunstoneDifficultyStats stats = SunstoneDifficulty.ResolveForCurrentPlayer();
        Assert.Equal(SunstoneDifficulty.Resolve(SunstoneDifficultyMode.Hard, 6).botHP, stats.botHP);
        // Comparing with level one's value shows that the account's level, not a default, was
        // used.
        Assert.NotEqual(SunstoneDifficulty.DefaultHard.botHP, stats.botHP);
    }
}
