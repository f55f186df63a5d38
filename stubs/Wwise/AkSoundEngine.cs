// Stand-in for the Wwise sound engine and its Unity integration: it records what the scripts post
// (events, MIDI sent to the synth, RTPC values) and keeps the callback of a Post that asks for one,
// sending it a beat each time 60/BPM seconds of game time have passed, BPM being the last value set
// on the "BPM" RTPC. The host may hand that callback the music's MIDI events.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

[Flags]
public enum AkCallbackType : uint { AK_MusicSyncBeat = 1, AK_MIDIEvent = 2 }

public enum AkMIDIEventTypes : byte { NOTE_OFF = 0x80, NOTE_ON = 0x90 }

public class AkCallbackInfo { }

public class AkMIDIEventCallbackInfo : AkCallbackInfo
{
    public AkMIDIEventTypes byType;
    public byte byChan, byOnOffNote, byVelocity;
}

public class AkMIDIPost
{
    public AkMIDIEventTypes byType;
    public byte byChan, byOnOffNote, byVelocity;
    public ulong uOffset;
}

public class AkMIDIPostArray
{
    internal readonly AkMIDIPost[] posts;
    public AkMIDIPostArray(int size) { posts = new AkMIDIPost[size]; }
    public AkMIDIPost this[int index] { get => posts[index]; set => posts[index] = value; }
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info);
}

public static class AkSoundEngine
{
    public static readonly List<(string eventName, GameObject gameObject)> posted = new List<(string, GameObject)>();
    // MIDI sent to the synth and still playing.
    public static readonly List<AkMIDIPost> midiPlaying = new List<AkMIDIPost>();
    public static readonly Dictionary<string, float> rtpcValues = new Dictionary<string, float>();
    static readonly List<(uint flags, AkCallbackManager.EventCallback callback)> callbacks = new List<(uint, AkCallbackManager.EventCallback)>();
    static float lastRenderTime, beatPhase;

    internal static void KeepCallback(uint flags, AkCallbackManager.EventCallback callback)
    {
        callbacks.Add((flags, callback));
        beatPhase = 0f;
    }

    public static void SetRTPCValue(string name, float value, GameObject gameObject) => rtpcValues[name] = value;

    public static void StopMIDIOnEvent() => midiPlaying.Clear();

    public static void RenderAudio()
    {
        rtpcValues.TryGetValue("BPM", out var bpm);
        beatPhase += (Time.time - lastRenderTime) * bpm / 60f;
        lastRenderTime = Time.time;
        for (; beatPhase > 0.999f; beatPhase -= 1f) Send(AkCallbackType.AK_MusicSyncBeat, new AkCallbackInfo());
    }

    public static void PlayMusicMIDI(AkMIDIEventCallbackInfo info) => Send(AkCallbackType.AK_MIDIEvent, info);

    static void Send(AkCallbackType type, AkCallbackInfo info)
    {
        foreach (var (flags, callback) in callbacks.ToArray()) {
            if ((flags & (uint)type) != 0) callback(null, type, info);
        }
    }
}

// The engine's native side: the struct lives in memory from Marshal.AllocHGlobal, and a pointer it
// did not hand out, or has freed, is refused.
public static class AkSoundEnginePINVOKE
{
    static readonly HashSet<IntPtr> allocated = new HashSet<IntPtr>();

    public static IntPtr CSharp_new_AkAudioSourceChangeCallbackInfo()
    {
        var pointer = Marshal.AllocHGlobal(sizeof(int));
        Marshal.WriteInt32(pointer, 0);
        allocated.Add(pointer);
        return pointer;
    }

    public static bool CSharp_AkAudioSourceChangeCallbackInfo_bOtherAudioPlaying_get(IntPtr pointer) =>
        Marshal.ReadByte(Check(pointer)) != 0;

    public static void CSharp_delete_AkAudioSourceChangeCallbackInfo(IntPtr pointer)
    {
        Marshal.FreeHGlobal(Check(pointer));
        allocated.Remove(pointer);
    }

    static IntPtr Check(IntPtr pointer) =>
        allocated.Contains(pointer) ? pointer : throw new InvalidOperationException("not an allocated struct: " + pointer);
}

namespace AK.Wwise
{
    public class Bank
    {
        public bool isLoaded { get; private set; }
        public void Load() => isLoaded = true;
        public void Unload() => isLoaded = false;
    }

    public class Event
    {
        // Set by whoever builds the scene.
        public string name;

        public void Post(GameObject gameObject) => AkSoundEngine.posted.Add((name, gameObject));

        public void Post(GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback)
        {
            Post(gameObject);
            AkSoundEngine.KeepCallback(flags, callback);
        }

        public void PostMIDI(GameObject gameObject, AkMIDIPostArray array) => AkSoundEngine.midiPlaying.AddRange(array.posts);
    }
}
