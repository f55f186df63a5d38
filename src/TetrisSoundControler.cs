/*
 * Drives the game's audio through the Wwise sound engine. Awake loads the bank and maps enum
 * values to events, and play and effect requests post those events. Beat callbacks from the
 * playing music set a flag that IsTimeToFall reads and clears, and the tempo is set through the
 * BPM RTPC. MIDI notes are buffered by AskMidiEvent and posted to the synth event in one batch on
 * flush.
 */
using AK.Wwise;
using AK;
using System.Collections.Generic;
using UnityEngine;

public class TetrisSoundControler : MonoBehaviour
{
    [Tooltip("Wwise soundbank")]
    public Bank audioBank;
    [Tooltip("Wwise event to play the music")]
    public Event play;
    [Tooltip("Wwise event to stop the music")]
    public Event stop;
    [Tooltip("Wwise event to pause the music")]
    public Event pause;
    [Tooltip("Wwise event to resume the music")]
    public Event resume;
    [Tooltip("Wwise Synth Event (play one note with Wwise synth)")]
    public Event synth;
    [Tooltip("Wwise Sound Fx Event")]
    public Event touch;
    [Tooltip("Wwise Sound Fx Event")]
    public Event line1;
    [Tooltip("Wwise Sound Fx Event")]
    public Event line2;
    [Tooltip("Wwise Sound Fx Event")]
    public Event line3;
    [Tooltip("Wwise Sound Fx Event")]
    public Event line4;
    [Tooltip("Wwise Sound Fx Event")]
    public Event drop;
    [Tooltip("Wwise Sound Fx Event")]
    public Event down;
    [Tooltip("Wwise Sound Fx Event")]
    public Event gameover;
    Dictionary<SoundFx, Event> SoundEffects;
    Dictionary<MusicEv, Event> MusicEvents;
    [Tooltip("Wwise BPM RTPC name")]
    public string bpmRTPC = "BPM";

    MidiEvent[] midiEvents;
    int midiEventId;
    bool onTheBeat;

    private TetrisSoundControler () { }
    private static TetrisSoundControler instance;
    /// <summary>
    /// Caches the first instance found in the scene. If none exists yet, it returns null and
    /// searches again on the next call.
    /// </summary>
    public static TetrisSoundControler GetInstance ()
    {
        if (instance == null) {
            instance = FindObjectOfType<TetrisSoundControler>();
        }
        return instance;
    }
    public void Awake ()
    {
        // The bank is loaded before any event is posted and unloaded in OnDestroy.
        audioBank.Load();
        // Every SoundFx value has an entry, so PlaySoundEffect finds an event for each member of
        // the enum.
        SoundEffects = new Dictionary<SoundFx, Event> ()
        {
            {SoundFx.TOUCH, touch},
            {SoundFx.LINE1, line1},
            {SoundFx.LINE2, line2},
            {SoundFx.LINE3, line3},
            {SoundFx.LINE4, line4},
            {SoundFx.DOWN, down},
            {SoundFx.DROP, drop},
            {SoundFx.GAMEOVER, gameover},
        };
        MusicEvents = new Dictionary<MusicEv, Event> ()
        {
            {MusicEv.PLAY, play},
            {MusicEv.PAUSE, pause},
            {MusicEv.RESUME, resume},
            {MusicEv.STOP, stop},
            {MusicEv.SYNTH, synth},
        };
        // Starts with room for 10 buffered MIDI events; AskMidiEvent doubles the array when it is
        // full.
        midiEvents = new MidiEvent[10];
        midiEventId = 0;
    }
    public void OnDestroy ()
    {
        audioBank.Unload();
    }
    public void SetBpm (float bpm)
    {
        // The RTPC is set on this object, the same one the music events are posted on.
        AkSoundEngine.SetRTPCValue(bpmRTPC, bpm, gameObject);
    }
    public bool IsTimeToFall ()
    {
        // Reads and clears the flag, so several beats between two calls still give a single true.
        bool res = onTheBeat;
        onTheBeat = false;
        return res;
    }
    public void PlaySoundEffect (SoundFx fx)
    {
        // The source object is looked up by scene path on every call. Effects are posted on that
        // object rather than on this component's object, then logged.
        GameObject sourceObject = GameObject.Find ("/BackgroundAndSpeacker");
        SoundEffects[fx].Post(sourceObject);
        LogControler.GetInstance().SoundFxEvent(fx);
    }
    public void TriggerMusicEvent (MusicEv me)
    {
        if (me == MusicEv.PLAY) {
            // Only PLAY registers for beat and MIDI callbacks; the other music events are posted
            // without them.
            play.Post (gameObject, (uint)(AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MIDIEvent), PlayEventCallback);
        }
        else {
            MusicEvents[me].Post(gameObject);
        }
    }
    void PlayEventCallback (object cookie, AkCallbackType type, AkCallbackInfo info)
    {
        // MIDI callbacks whose info is not an AkMIDIEventCallbackInfo are ignored.
        if (type == AkCallbackType.AK_MIDIEvent) {
            AkMIDIEventCallbackInfo callbackInfo = info as AkMIDIEventCallbackInfo;
            if (callbackInfo != null) {
                LogControler.GetInstance().MidiEvent(callbackInfo);
            }
        }
        if (type == AkCallbackType.AK_MusicSyncBeat) {
            onTheBeat = true;
        }
    }
    public class MidiEvent
    {
        public AkMIDIEventTypes type;
        public byte chan;
        public byte onOffNote;
        public byte velocity;
    }
    public void AskMidiEvent (MidiEvent me, bool flush)
    {
        // The buffer grows by doubling: with 10 slots, the 11th event copies them into a 20-slot
        // array.
        if (midiEventId >= midiEvents.Length) {
            MidiEvent[] newMidiEvents = new MidiEvent[midiEvents.Length * 2];
            for (int i = 0; i < midiEvents.Length; i++) {
                newMidiEvents[i] = midiEvents[i];
            }
            midiEvents = newMidiEvents;
        }
        midiEvents[midiEventId++] = me;
        if (flush) {
            // On flush, each buffered event is copied into a native post array with zero offset
            // and posted on the synth event. The count is then reset, and later events overwrite
            // the old slots.
            AkMIDIPostArray array = new AkMIDIPostArray(midiEventId);
            for (int i = 0; i < midiEventId; i++) {
                array[i] = new AkMIDIPost() {
                    byType = midiEvents[i].type,
                    byChan = midiEvents[i].chan,
                    byOnOffNote = midiEvents[i].onOffNote,
                    byVelocity = midiEvents[i].velocity,
                    uOffset = 0,
                };
            }
            synth.PostMIDI(gameObject, array);
            midiEventId = 0;
        }
    }
    public void StopAllMidiEvents ()
    {
        AkSoundEngine.StopMIDIOnEvent ();
    }

    public enum SoundFx { TOUCH, LINE1, LINE2, LINE3, LINE4, DROP, DOWN, GAMEOVER }
    public enum MusicEv { PLAY, PAUSE, RESUME, STOP, SYNTH }

}
