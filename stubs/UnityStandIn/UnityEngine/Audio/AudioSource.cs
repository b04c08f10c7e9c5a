// Stand-in of Unity's AudioSource (UnityEngine): plays its clip's samples in frame time, runs OnAudioFilterRead on its
// object's components while it plays and keeps what it played for GetOutputData. No listener, 3D roll-off or mixer
// effect is rebuilt: spatial values are kept.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Audio;
using UnityStandIn;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public partial class AudioSource : Behaviour
    {
        /// <summary>The output format when no clip plays (OnAudioFilterRead alone makes the sound).</summary>
        const int OutputChannels = 2, KeptFrames = 8192;

        static readonly List<AudioSource> s_playing = new List<AudioSource>();
        static readonly Dictionary<Type, MethodInfo> s_filters = new Dictionary<Type, MethodInfo>();

        static AudioSource()
        {
            Engine.BeforeFrame += PlayFrame;
            Engine.OnReset += s_playing.Clear;
        }

        bool m_playing;
        double m_due;
        float[] m_played = new float[0];
        int m_playedChannels = 1;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        /// <summary>
        /// Pitch is kept but never applied: samples advance at the clip's own rate, whereas Unity
        /// plays faster or slower by this factor.
        /// </summary>
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => m_playing;

        /// <summary>The play position in sample frames of the clip.</summary>
        public int timeSamples { get; set; }

        public float time
        {
            get => clip != null && clip.frequency > 0 ? (float)timeSamples / clip.frequency : 0f;
            set => timeSamples = clip != null ? (int)(value * clip.frequency) : 0;
        }

        /// <summary>Plays from the current position (a paused source goes on); a playing source starts again.</summary>
        public void Play()
        {
            if (m_playing)
            {
                timeSamples = 0;
            }
            m_playing = clip != null || Filters().Count > 0;
            if (m_playing && !s_playing.Contains(this))
            {
                s_playing.Add(this);
            }
        }

        public void Pause()
        {
            m_playing = false;
        }

        public void UnPause()
        {
            Play();
        }

        public void Stop()
        {
            m_playing = false;
            timeSamples = 0;
        }

        /// <summary>The last samples of that channel that left the source (silence while it does not play).</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            if (samples == null)
            {
                return;
            }
            int frames = m_played.Length / m_playedChannels;
            for (int i = 0; i < samples.Length; i++)
            {
                int frame = frames - samples.Length + i;
                samples[i] = m_playing && frame >= 0 && channel < m_playedChannels ? m_played[frame * m_playedChannels + channel] : 0f;
            }
        }

        static void PlayFrame()
        {
            foreach (AudioSource source in s_playing.ToArray())
            {
                if (IsNull(source) || !source.m_playing)
                {
                    s_playing.Remove(source);
                }
                else if (!source.isActiveAndEnabled)
                {
                    source.Stop();
                }
                else
                {
                    source.PlayFor(Time.deltaTime);
                }
            }
        }

        /// <summary>Plays the samples due in seconds: the clip's from the position, then the filters, then the volume.</summary>
        void PlayFor(float seconds)
        {
            int channels = clip != null ? clip.channels : OutputChannels;
            m_due += seconds * (clip != null ? clip.frequency : AudioSettings.outputSampleRate);
            int frames = (int)m_due;
            m_due -= frames;
            float[] buffer = new float[frames * channels];
            bool ended = false;
            if (clip != null)
            {
                bool looping = loop && clip.samples > 0;
                int take = looping ? frames : Math.Max(0, Math.Min(frames, clip.samples - timeSamples));
                float[] part = new float[take * channels];
                if (take > 0)
                {
                    clip.Read(timeSamples, part);
                }
                Array.Copy(part, buffer, part.Length);
                timeSamples = looping ? (timeSamples + take) % clip.samples : timeSamples + take;
                ended = !looping && timeSamples >= clip.samples;
            }
            // Filters run here on the thread that runs the frame, over as many sample frames as
            // the frame's time covers, whereas Unity calls OnAudioFilterRead on its audio thread
            // in fixed-size DSP buffers.
            foreach (KeyValuePair<MonoBehaviour, MethodInfo> filter in Filters())
            {
                try
                {
                    filter.Value.Invoke(filter.Key, new object[] { buffer, channels });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException, filter.Key);
                }
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] *= mute ? 0f : volume;
            }
            Keep(buffer, channels);
            if (ended)
            {
                Stop();
            }
        }

        void Keep(float[] buffer, int channels)
        {
            float[] old = channels == m_playedChannels ? m_played : new float[0];
            int keep = Math.Min(KeptFrames * channels, old.Length + buffer.Length);
            float[] played = new float[keep];
            int fromOld = Math.Max(0, keep - buffer.Length);
            Array.Copy(old, old.Length - fromOld, played, 0, fromOld);
            Array.Copy(buffer, buffer.Length - (keep - fromOld), played, fromOld, keep - fromOld);
            m_played = played;
            m_playedChannels = channels;
        }

        /// <summary>The enabled behaviours on this object with OnAudioFilterRead(float[] data, int channels).</summary>
        List<KeyValuePair<MonoBehaviour, MethodInfo>> Filters()
        {
            List<KeyValuePair<MonoBehaviour, MethodInfo>> filters = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            {
                Type type = b.GetType();
                if (!s_filters.TryGetValue(type, out MethodInfo m))
                {
                    for (Type t = type; m == null && t != null; t = t.BaseType)
                    {
                        m = t.GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                            null, new[] { typeof(float[]), typeof(int) }, null);
                    }
                    s_filters[type] = m;
                }
                if (m != null && b.isActiveAndEnabled)
                {
                    filters.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(b, m));
                }
            }
            return filters;
        }
    }
}
