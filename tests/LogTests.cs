/*
 * Drives LogControler through writing, ending, replaying and repairing logs, with each test
 * starting from the state that Game.Reset returns in the field initializer. The writer test builds
 * a log name from the counter in gameId.txt and fills the log under a comma-decimal culture. It
 * then checks the event order that Game.StopLog reads back, where each block event expands into an
 * opening entry, one entry per cube and a closing entry. The replay test writes a short log,
 * reopens it in reader mode and walks it forward and backward, then decodes the stored cube,
 * score, sound and MIDI data. The last tests cover files left by a crash and how questionnaires
 * get their names.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LogTests
{
    readonly LogControler log = Game.Reset();

    /// <summary>
    /// Builds the expected words for one block: the outer event, the cube event repeated cubes
    /// times, then the outer event again, so Group("A", "B", 2) gives "A B B A".
    /// </summary>
    static string Group(string outer, string cube, int cubes) => outer + string.Concat(Enumerable.Repeat(" " + cube, cubes)) + " " + outer;

    [Fact]
    public void WritesEachEventAsAJsonLine()
    {
        // Seeds the game id counter with 41; GetNewLogName puts that id in the name and writes
        // back 42, as the next two asserts check.
        Directory.CreateDirectory(Application.persistentDataPath + "/Data");
        File.WriteAllText(Application.persistentDataPath + "/Data/gameId.txt", "41");
        var name = log.GetNewLogName(3);
        // The name is digits, a dash, the id 41, two underscores, any text, then the stage number
        // just before .log.
        Assert.Matches(@"^\d+-41__.*_stage3\.log$", name);
        Assert.Equal("42", File.ReadAllText(Application.persistentDataPath + "/Data/gameId.txt"));
        // The lock sits in Game.Logs under the log's name without its extension and exists only
        // while the log is open for writing.
        var lockFile = Game.Logs + Path.GetFileNameWithoutExtension(name) + ".lock";

        // Under a comma locale the numbers stay JSON.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try {
            log.StartLog(name, LogControler.Mode.WRITER);
            Assert.True(File.Exists(lockFile));
            // A T piece with no parent; its four cubes make up each four-cube group below.
            var tetro = new Tetromino(null, Data.GetInstance().name2type["T"]);
            log.StartGame(3);
            log.Create("T");
            log.Launch(tetro);
            log.Action(GameControler.Move.LEFT, LogControler.EventStatus.PENDING, Game.V(-1, 0));
            log.Score(100, 2, 1, true);
            log.Key(KeyCode.Space, true);
            log.Button(GameControler.Move.DROP, true);
            log.DestroyBlock(tetro);
            log.ReleaseBlock(tetro);
            log.DestroyAnnounced(new Queue<Tetromino>(new[] { tetro }));
            log.DestroyLine(5, tetro.cubes);
            // The grid holds one cube and one null, and the expected group has a single
            // DESTROY_CUBE, so the null cell adds no entry.
            log.DestroyGrid(new GameObject[,] { { tetro.cubes[0], null } });
            log.Gameover();
            log.MidiEvent(new AkMIDIEventCallbackInfo { byType = AkMIDIEventTypes.NOTE_ON, byChan = 1, byOnOffNote = 60, byVelocity = 100 });
            log.BpmChange(97.5f);
            log.FpfChange(12);
            log.SoundFxEvent(TetrisSoundControler.SoundFx.LINE2);
            log.StatAsteroid(7, 1, 0.5f, true, "visible", "left", 0.25f);
            log.StatAsteroidErreur(8, 2, -0.5f);
            log.ComputeStatsAsteroid("visible", 0.5f, 0.75f);
        }
        finally {
            // Restored in finally so that a failing step does not leave later tests running under
            // fr-FR.
            CultureInfo.CurrentCulture = culture;
        }
        // The test never writes ENDGAME, yet it is the last entry read back once the log is
        // stopped.
        var entries = Game.StopLog(name);

        // Stopping the log removes the lock it created at start.
        Assert.False(File.Exists(lockFile));
        Assert.Equal("STARTGAME CREATE_NEXT LAUNCH LEFT SCORE KEYPRESS BUTTONPRESS "
            + Group("DESTROY_TETRO", "DESTROY_CUBE", 4) + " " + Group("RELEASE_TETRO", "RELEASE_CUBE", 4) + " "
            + Group("DESTROY_NEXT", "DESTROY_CUBE", 4) + " " + Group("DESTROY_LINE", "DESTROY_CUBE", 4) + " "
            + Group("DESTROY_GRID", "DESTROY_CUBE", 1)
            + " GAMEOVER MIDI BPM FPF SOUNDFX ASTEROID_EXPLOSION ASTEROID_EXPLOSION ASTEROID_STATS ENDGAME",
            string.Join(" ", entries.Select(e => (string)e["event"])));
        // Entry 0 is STARTGAME, which records the stage number passed to StartGame.
        Assert.Equal(3, (int)entries[0]["data"]["stage"]);
        // Entry 3 is LEFT, and it stores the offset given as V(-1, 0).
        Assert.Equal(-1f, (float)entries[3]["data"]["offset"]["x"]);
        // Entry 7 opens the DESTROY_TETRO group as PENDING, and entry 12 closes it as DONE after
        // the four cube entries in between.
        Assert.Equal(new[] { "PENDING", "DONE" }, new[] { entries[7], entries[12] }.Select(e => (string)e["status"]));
        // Entry 8, the first cube of that group, carries the name T3.
        Assert.Equal("T3", (string)entries[8]["data"]["name"]);
        Assert.Equal(97.5f, (float)Game.Entries(entries, "BPM")[0]["data"]["bpm"]);
        Assert.True((bool)Game.Entries(entries, "ASTEROID_EXPLOSION")[0]["data"]["success"]);
        Assert.Equal("LINE2", (string)Game.Entries(entries, "SOUNDFX")[0]["data"]["fx"]);
    }

    [Fact]
    public void StartingALogEndsTheOpenOneAndItsLock()
    {
        // A second StartLog without a stop ends the first log: its lock is gone and it already
        // ends with ENDGAME, while the second log keeps its lock.
        var first = Game.StartLog();
        var second = Game.StartLog();
        Assert.False(File.Exists(Game.Logs + Path.GetFileNameWithoutExtension(first) + ".lock"));
        Assert.True(File.Exists(Game.Logs + Path.GetFileNameWithoutExtension(second) + ".lock"));
        Assert.Equal("ENDGAME", (string)Game.StopLog(first).Last()["event"]);
    }

    [Fact]
    public void ReplaysALogBothWays()
    {
        // Game.StartLog returns a name relative to Game.Logs, hence the prefix when the log is
        // reopened for reading below.
        var name = Game.StartLog();
        log.Create("T");
        // One frame passes between the two writes, so the DESTROY_CUBE tick is one past the first
        // entry's tick, as checked below.
        Game.Frames(1);
        log.DestroyCube(CubesPool.GetInstance().GetCube(null, Game.V(2, 3), new Color(1f, 0.5f, 0f), "T0", true));
        log.Score(100, 2, 1, false);
        log.SoundFxEvent(TetrisSoundControler.SoundFx.DROP);
        log.MidiEvent(new AkMIDIEventCallbackInfo { byType = AkMIDIEventTypes.NOTE_OFF, byChan = 3, byOnOffNote = 61, byVelocity = 0 });
        log.StopLog();

        log.StartLog(Game.Logs + name, LogControler.Mode.READER);
        // GotoFirstEntry returns the frame of the first entry; GetNextEntryFrame reports it before
        // reading starts and gives -1 once the entries run out.
        var first = log.GotoFirstEntry();
        log.SetForward(true);
        Assert.Equal(first, log.GetNextEntryFrame());
        var forward = new List<LogControler.LogEntry>();
        // GetNextEntry returns null past the last entry in the current direction.
        for (var e = log.GetNextEntry(); e != null; e = log.GetNextEntry()) forward.Add(e);
        Assert.Equal(-1, log.GetNextEntryFrame());
        Assert.Equal("CREATE_NEXT DESTROY_CUBE SCORE SOUNDFX MIDI ENDGAME", string.Join(" ", forward.Select(e => e.eventType)));
        Assert.Equal(first + 1, forward[1].tick);

        // GotoLastEntry returns the tick of ENDGAME; reading backward from there yields the same
        // entries in reverse order.
        Assert.Equal(forward[5].tick, log.GotoLastEntry());
        log.SetForward(false);
        var backward = new List<LogControler.LogEntry>();
        for (var e = log.GetNextEntry(); e != null; e = log.GetNextEntry()) backward.Add(e);
        Assert.Equal(Enumerable.Reverse(forward), backward);

        // The JsonTo helpers turn fields of the stored data back into the Unity and enum values
        // that were logged.
        var cube = forward[1].data;
        Assert.Equal(new Color(1f, 0.5f, 0f), log.JsonToColor(cube));
        Assert.Equal(Game.V(2, 3), log.JsonToVector3(cube));
        Assert.Equal("T0", log.JsonToName(cube));
        // "lines" holds the second argument of Score, read back as an unsigned 2.
        Assert.Equal(2u, log.JsonToUint(forward[2].data, "lines"));
        Assert.Equal(TetrisSoundControler.SoundFx.DROP, log.JsonToSoundFx(forward[3].data));
        var midi = log.JsonToMidi(forward[4].data);
        Assert.Equal((AkMIDIEventTypes.NOTE_OFF, 3, 61, 0), (midi.type, midi.chan, midi.onOffNote, midi.velocity));
    }

    [Fact]
    public void AnUnfinishedLogBecomesCorruptedAtStart()
    {
        // A log left beside its lock counts as unfinished: it is renamed to .corrupted and its
        // lock is removed, while a lock with no log stays.
        File.WriteAllText(Game.Logs + "crashed.log", "[");
        File.Create(Game.Logs + "crashed.lock").Close();
        File.Create(Game.Logs + "alone.lock").Close();
        log.ManageCorruptedLogs();
        Assert.Equal(new[] { "alone.lock", "crashed.corrupted" }, Directory.GetFiles(Game.Logs).Select(Path.GetFileName).OrderBy(f => f));
    }

    [Fact]
    public void QuestionnairesTakeTheLastLogsName()
    {
        // SurveyToFile uses the name of the last stopped log; passing true writes a .gquest file,
        // and the default writes .quest.
        var name = Path.GetFileNameWithoutExtension(Game.StartLog());
        log.StopLog();
        log.SurveyToFile("{\"answer\":1}", true);
        log.SurveyToFile("{\"answer\":2}");
        Assert.Equal("{\"answer\":1}", File.ReadAllText(Game.Logs + name + ".gquest"));
        Assert.Equal("{\"answer\":2}", File.ReadAllText(Game.Logs + name + ".quest"));
    }
}
