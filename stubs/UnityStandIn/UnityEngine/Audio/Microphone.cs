// Stand-in of Unity's Microphone (UnityEngine): the machine's microphones are those the host sets (the console's `mic`
// command plugs one in); a recording writes what the microphone hears (the sound the host names, then silence) into its
// clip in frame time.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public static class Microphone
    {
        sealed class Recording
        {
            public AudioClip clip;
            public bool loop;
            public int position;
            public double due;
        }

        static string[] s_devices = new string[0];
        static readonly Dictionary<string, Recording> s_recordings = new Dictionary<string, Recording>();
        static float[] s_heard = new float[0];
        static int s_heardRate = 1;
        static double s_heardSeconds;

        static Microphone()
        {
            Engine.BeforeFrame += RecordFrame;
            Engine.OnReset += () =>
            {
                s_devices = new string[0];
                s_recordings.Clear();
                Hear(null);
            };
        }

        public static string[] devices => (string[])s_devices.Clone();

        /// <summary>Stand-in hook: the host (the start or a test) sets the machine's microphones.</summary>
        public static void SetDevices(params string[] names)
        {
            s_devices = names ?? new string[0];
        }

        /// <summary>Stand-in hook: what the microphone hears from the next recorded frame on, once (null: silence).</summary>
        public static void Hear(AudioClip sound)
        {
            s_heardSeconds = 0;
            s_heard = new float[0];
            if (sound == null || sound.samples == 0)
            {
                return;
            }
            float[] all = new float[sound.samples * sound.channels];
            sound.GetData(all, 0);
            s_heard = new float[sound.samples];
            for (int i = 0; i < all.Length; i++)
            {
                s_heard[i / sound.channels] += all[i] / sound.channels;
            }
            s_heardRate = sound.frequency;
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
            s_recordings[Key(deviceName)] = new Recording { clip = clip, loop = loop };
            return clip;
        }

        public static void End(string deviceName) => s_recordings.Remove(Key(deviceName));

        public static bool IsRecording(string deviceName) => s_recordings.ContainsKey(Key(deviceName));

        /// <summary>The sample the recording writes next (0 when it does not record).</summary>
        public static int GetPosition(string deviceName) => s_recordings.TryGetValue(Key(deviceName), out Recording r) ? r.position : 0;

        /// <summary>Each recording takes the frame's samples of what is heard; one that does not loop ends when its clip is full.</summary>
        static void RecordFrame()
        {
            if (s_recordings.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<string, Recording> pair in new List<KeyValuePair<string, Recording>>(s_recordings))
            {
                Recording r = pair.Value;
                int length = r.clip.samples;
                r.due += Time.deltaTime * r.clip.frequency;
                int count = r.loop ? (int)r.due : Math.Min((int)r.due, length - r.position);
                r.due -= (int)r.due;
                float[] data = new float[count];
                for (int i = 0; i < count; i++)
                {
                    int at = (int)((s_heardSeconds + (double)i / r.clip.frequency) * s_heardRate);
                    data[i] = at < s_heard.Length ? s_heard[at] : 0f;
                }
                r.clip.SetData(data, r.position);
                int next = r.position + count;
                r.position = length > 0 ? next % length : 0;
                if (!r.loop && next >= length)
                {
                    s_recordings.Remove(pair.Key);
                }
            }
            s_heardSeconds += Time.deltaTime;
        }
    }
}
