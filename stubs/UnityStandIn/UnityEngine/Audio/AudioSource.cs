// Stand-in of Unity's audio (UnityEngine): AudioClip keeps samples, AudioSource keeps its state, Microphone lists the devices the host sets.
// Playing in frame time and recording come in a later round.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        AIFF = 2,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }

    /// <summary>Interleaved float samples in memory.</summary>
    public partial class AudioClip : Object
    {
        float[] m_data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name ?? "",
                samples = Math.Max(0, lengthSamples),
                channels = Math.Max(1, channels),
                frequency = frequency,
                m_data = new float[Math.Max(0, lengthSamples) * Math.Max(1, channels)]
            };
        }

        /// <summary>Writes interleaved samples from offsetSamples on, wrapping round the clip's end as Unity does.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_data.Length == 0)
            {
                return false;
            }
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                m_data[(start + i) % m_data.Length] = data[i];
            }
            return true;
        }

        /// <summary>Reads interleaved samples from offsetSamples on, wrapping round the clip's end as Unity does.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_data.Length == 0)
            {
                return false;
            }
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = m_data[(start + i) % m_data.Length];
            }
            return true;
        }
    }

    /// <summary>Keeps clip, volume and play state; the clip is not yet played in frame time, so time stays where it is set.</summary>
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float time { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        /// <summary>The samples leaving the source now; silence until playback runs in frame time.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            if (samples != null)
            {
                Array.Clear(samples, 0, samples.Length);
            }
        }
    }

    /// <summary>The microphones are those the host sets (none by default); a recording is a silent clip of the asked length.</summary>
    public static class Microphone
    {
        static string[] s_devices = new string[0];
        static readonly Dictionary<string, AudioClip> s_recordings = new Dictionary<string, AudioClip>();

        public static string[] devices => (string[])s_devices.Clone();

        /// <summary>Stand-in hook: the host (the start or a test) sets the machine's microphones.</summary>
        public static void SetDevices(params string[] names)
        {
            s_devices = names ?? new string[0];
        }

        static string Key(string device) => string.IsNullOrEmpty(device) ? (s_devices.Length > 0 ? s_devices[0] : "") : device;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (Array.IndexOf(s_devices, Key(deviceName)) < 0)
            {
                Debug.LogError("Microphone.Start: no microphone '" + deviceName + "'");
                return null;
            }
            AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_recordings[Key(deviceName)] = clip;
            return clip;
        }

        public static void End(string deviceName) => s_recordings.Remove(Key(deviceName));
        public static bool IsRecording(string deviceName) => s_recordings.ContainsKey(Key(deviceName));

        /// <summary>The sample position of the recording; it does not advance yet.</summary>
        public static int GetPosition(string deviceName) => 0;
    }
}
