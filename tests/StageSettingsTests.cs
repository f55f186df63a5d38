/*
 * Checks the per-stage values that StageSettingsControler gives after ApplicationControler loads a
 * stage: tempo and fall speed by level, the sync and mute flags, and the stage pairs that help and
 * hinder switch between. The first test sets values before any log is open, which shows that a
 * value is logged only while a log is open and only when it differs from the value returned before
 * it.
 */
using System.Linq;
using Xunit;
using static Data;

public class StageSettingsTests
{
    readonly StageSettingsControler settings;

    public StageSettingsTests()
    {
        Game.Reset();
        settings = StageSettingsControler.GetInstance();
    }

    static void Load(StageId stage) => ApplicationControler.GetInstance().LoadScene(stage);

    [Fact]
    public void TempoAndFallSpeedFollowTheLevelAndAreLoggedOnAChange()
    {
        // These calls run before the log opens and leave 48 as the last fall speed and 0 as the
        // last tempo, so only later changes are logged.
        Load(StageId.TETRIS_APPLE);
        settings.GetNextFpf(0);
        Load(StageId.TETRIS_ORANGE);
        Assert.Equal(0f, settings.GetNextBpm(25));
        var name = Game.StartLog();

        Load(StageId.TETRIS_APPLE);
        // Levels 0 and 9 share 100 BPM, so only the first is logged; level 9's fall speed equals
        // the 48 already set, so the FPF entries hold just 28 and 8.
        Assert.Equal(new[] { 100f, 100f, 110f, 140f }, new uint[] { 0, 9, 15, 1000 }.Select(settings.GetNextBpm));
        Assert.Equal(new uint[] { 48, 28, 8 }, new uint[] { 9, 25, 1000 }.Select(settings.GetNextFpf));
        Load(StageId.TETRIS_BANANA);
        Assert.Equal(new[] { 95f, 120f }, new uint[] { 1, 1000 }.Select(settings.GetNextBpm));
        Load(StageId.TETRIS_ORANGE);
        // TETRIS_ORANGE gives 0, which differs from BANANA's last 120, so it is logged too.
        Assert.Equal(0f, settings.GetNextBpm(0));

        var entries = Game.StopLog(name);
        Assert.Equal(new[] { 100f, 110f, 140f, 95f, 120f, 0f }, Game.Entries(entries, "BPM").Select(e => (float)e["data"]["bpm"]));
        Assert.Equal(new uint[] { 28, 8 }, Game.Entries(entries, "FPF").Select(e => (uint)e["data"]["fpf"]));
    }

    [Fact]
    public void SyncAndMuteFollowTheStage()
    {
        Load(StageId.TETRIS_APPLE);
        Assert.Equal((true, false, false), (settings.IsEverSync(), settings.IsAtLevelSync(), settings.IsMute()));
        Assert.True(settings.IsStage(StageId.TETRIS_APPLE));
        Load(StageId.TETRIS_ORANGE);
        Assert.Equal((false, false, true), (settings.IsEverSync(), settings.IsAtLevelSync(), settings.IsMute()));
        Assert.False(settings.IsStage(StageId.TETRIS_APPLE));
        Load(StageId.TETRIS_PEAR);
        Assert.Equal((false, true, false), (settings.IsEverSync(), settings.IsAtLevelSync(), settings.IsMute()));
    }

    [Fact]
    public void HelpAndHinderBorrowTwoStagesSettings()
    {
        // HELP switches between PEAR and BANANA, HINDER between APPLE and ORANGE, and PEAR keeps
        // itself either way, while the current stage stays the loaded one.
        foreach (var (stage, first, second) in new[] {
            (StageId.TETRIS_HELP, StageId.TETRIS_PEAR, StageId.TETRIS_BANANA),
            (StageId.TETRIS_HINDER, StageId.TETRIS_APPLE, StageId.TETRIS_ORANGE),
            (StageId.TETRIS_PEAR, StageId.TETRIS_PEAR, StageId.TETRIS_PEAR) }) {
            Load(stage);
            Assert.Equal((int)stage, settings.GetCurrentStage());
            Assert.Equal((int)first, settings.GetDynamicStage());
            settings.DynamicStageChange(true);
            Assert.Equal((int)second, settings.GetDynamicStage());
            settings.DynamicStageChange(false);
            Assert.Equal((int)first, settings.GetDynamicStage());
        }
        Load(StageId.TETRIS_HELP);
        settings.DynamicStageChange(true);
        Assert.Equal(5u, settings.GetLinesPerLevel());
    }
}
