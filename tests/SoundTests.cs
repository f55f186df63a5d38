/*
 * Checks TetrisSoundControler against what the sound engine records: posted events, RTPC values
 * and the MIDI that is playing. The constructor keeps the controller's object inactive until its
 * bank and events are assigned, so its start-up code sees them set. The tests cover the bank's
 * lifetime, the objects that effects and music are posted on, the timing of falls at a given
 * tempo, MIDI queuing and flushing, and the native memory owned by the audio source callback info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AK.Wwise;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The sound controller as the scene holds it: its events named after its fields, beside the
/// speaker object that the effects are posted on.
/// </summary>
public class SoundTests
{
    readonly LogControler log = Game.Reset();
    readonly TetrisSoundControler sound;

    public SoundTests()
    {
        // The effect post is recorded on the object with this name, as the posted list shows
        // below.
        new GameObject("BackgroundAndSpeacker");
        var go = new GameObject("Sound");
        go.SetActive(false);
        sound = go.AddComponent<TetrisSoundControler>();
        sound.audioBank = new Bank();
        foreach (var field in typeof(TetrisSoundControler).GetFields().Where(f => f.FieldType == typeof(AK.Wwise.Event))) {
            field.SetValue(sound, new AK.Wwise.Event { name = field.Name });
        }
        go.SetActive(true);
    }

    [Fact]
    public void TheBankIsLoadedWhileTheControlerLives()
    {
        Assert.True(sound.audioBank.isLoaded);
        Assert.Same(sound, TetrisSoundControler.GetInstance());
        Object.Destroy(sound.gameObject);
        Assert.False(sound.audioBank.isLoaded);
    }

    [Fact]
    public void PostsEffectsAndMusicAndFallsOnTheBeat()
    {
        var name = Game.StartLog();
        // Clears posts made while the controller started, so the list holds only this test's
        // events.
        AkSoundEngine.posted.Clear();
        sound.PlaySoundEffect(TetrisSoundControler.SoundFx.LINE4);
        foreach (TetrisSoundControler.MusicEv music in Enum.GetValues(typeof(TetrisSoundControler.MusicEv))) {
            sound.TriggerMusicEvent(music);
        }
        Assert.Equal("line4 on BackgroundAndSpeacker, play on Sound, pause on Sound, resume on Sound, stop on Sound, synth on Sound",
            string.Join(", ", AkSoundEngine.posted.Select(p => p.eventName + " on " + p.gameObject.name)));

        sound.SetBpm(120f);
        Assert.Equal(120f, AkSoundEngine.rtpcValues["BPM"]);
        var falls = new List<int>();
        // At 120 BPM, IsTimeToFall turns true on frames 30, 60 and 90 and on no other frame of the
        // 90.
        for (var frame = 1; frame <= 90; frame++) {
            Game.Frames(1);
            if (sound.IsTimeToFall()) falls.Add(frame);
        }
        Assert.Equal(new[] { 30, 60, 90 }, falls);

        // A MIDI note played through the engine is also logged, as the single MIDI entry with note
        // 64 shows.
        AkSoundEngine.PlayMusicMIDI(new AkMIDIEventCallbackInfo { byType = AkMIDIEventTypes.NOTE_ON, byChan = 2, byOnOffNote = 64, byVelocity = 90 });
        var entries = Game.StopLog(name);
        Assert.Equal("LINE4", (string)Game.Entries(entries, "SOUNDFX").Single()["data"]["fx"]);
        Assert.Equal(64, (int)Game.Entries(entries, "MIDI").Single()["data"]["onOffNote"]);
    }

    [Fact]
    public void QueuedMidiGoesToTheSynthOnFlush()
    {
        sound.StopAllMidiEvents();
        for (byte note = 1; note <= 11; note++) {
            // With flush false the notes only queue and nothing plays; the next call with true
            // sends the queued notes in order, followed by its own note.
            sound.AskMidiEvent(new TetrisSoundControler.MidiEvent { type = AkMIDIEventTypes.NOTE_ON, onOffNote = note }, false);
        }
        Assert.Empty(AkSoundEngine.midiPlaying);
        sound.AskMidiEvent(new TetrisSoundControler.MidiEvent { type = AkMIDIEventTypes.NOTE_ON, onOffNote = 12 }, true);
        sound.AskMidiEvent(new TetrisSoundControler.MidiEvent { type = AkMIDIEventTypes.NOTE_OFF, onOffNote = 13 }, true);
        Assert.Equal(Enumerable.Range(1, 13), AkSoundEngine.midiPlaying.Select(m => (int)m.byOnOffNote));
        Assert.Equal(AkMIDIEventTypes.NOTE_OFF, AkSoundEngine.midiPlaying.Last().byType);
        sound.StopAllMidiEvents();
        Assert.Empty(AkSoundEngine.midiPlaying);
    }

    [Fact]
    public void AudioSourceChangeInfoFreesItsOwnStructOnce()
    {
        // The default constructor allocates a native struct that the object owns; writing byte 1
        // at its pointer flips bOtherAudioPlaying, so the property reads that native memory.
        var info = new AkAudioSourceChangeCallbackInfo();
        var pointer = AkAudioSourceChangeCallbackInfo.getCPtr(info);
        Assert.False(info.bOtherAudioPlaying);
        Marshal.WriteByte(pointer, 1);
        Assert.True(info.bOtherAudioPlaying);

        // A wrapper given false for ownership leaves the memory in place on Dispose, so the value
        // can still be read.
        new AkAudioSourceChangeCallbackInfo(pointer, false).Dispose();
        Assert.True(info.bOtherAudioPlaying);
        // Two Dispose calls free the struct once and zero the pointer; reading the old pointer
        // afterwards throws.
        info.Dispose();
        info.Dispose();
        Assert.Equal(IntPtr.Zero, AkAudioSourceChangeCallbackInfo.getCPtr(info));
        Assert.Throws<InvalidOperationException>(() => AkSoundEnginePINVOKE.CSharp_AkAudioSourceChangeCallbackInfo_bOtherAudioPlaying_get(pointer));
    }
}
