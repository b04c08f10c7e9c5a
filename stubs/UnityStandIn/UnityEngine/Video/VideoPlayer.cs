// Stand-in of Unity's UnityEngine.Video: a VideoPlayer keeps its settings and play state; decoding and playback come in a later round.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public partial class VideoPlayer : Behaviour
    {
        readonly Dictionary<ushort, AudioSource> m_targets = new Dictionary<ushort, AudioSource>();

        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public double time { get; set; }
        public double length => 0.0;
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = !string.IsNullOrEmpty(url);
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0.0;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_targets[trackIndex] = source;
        public AudioSource GetTargetAudioSource(ushort trackIndex) => m_targets.TryGetValue(trackIndex, out AudioSource s) ? s : null;
    }
}
