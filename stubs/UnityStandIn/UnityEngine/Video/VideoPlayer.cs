// Stand-in of Unity's UnityEngine.Video: a VideoPlayer fetches its URL when played, reads the length from the
// MP4 header and plays in frame time (no frames are decoded; the target texture stays as it is).
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;
using UnityStandIn;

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
        string m_url;
        bool m_loading;
        double m_length;

        /// <summary>Setting another URL drops the prepared length and rewinds.</summary>
        public string url
        {
            get { return m_url; }
            set
            {
                if (value != m_url)
                {
                    m_url = value;
                    isPrepared = false;
                    m_length = 0.0;
                    time = 0.0;
                }
            }
        }

        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        /// <summary>
        /// Setting time only stores the number for Tick to advance; Unity's setter seeks the video.
        /// </summary>
        public double time { get; set; }
        public double length => m_length;
        public bool isPrepared { get; private set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool isPlaying { get; private set; }

        /// <summary>Plays from the current time once the file is fetched; time runs while the object is active.</summary>
        public void Play()
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            isPlaying = true;
            Load();
            Engine.AfterFrame -= Tick;
            Engine.AfterFrame += Tick;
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

        void Load()
        {
            if (isPrepared || m_loading)
            {
                return;
            }
            m_loading = true;
            string loading = url;
            UnityWebRequest request = UnityWebRequest.Get(loading);
            request.SendWebRequest().completed += op =>
            {
                m_loading = false;
                if (loading == m_url && request.result == UnityWebRequest.Result.Success)
                {
                    byte[] data = request.downloadHandler.data;
                    m_length = Mp4Duration(data, 0, data.Length);
                    isPrepared = true;
                }
                else if (loading == m_url)
                {
                    Debug.LogError("VideoPlayer cannot read " + loading + ": " + request.error);
                    isPlaying = false;
                }
                request.Dispose();
            };
        }

        void Tick()
        {
            if (this == null || !isPlaying)
            {
                Engine.AfterFrame -= Tick;
                return;
            }
            if (!isPrepared || !isActiveAndEnabled)
            {
                return;
            }
            time += Time.deltaTime;
            if (time >= m_length)
            {
                if (isLooping && m_length > 0.0)
                {
                    time %= m_length;
                }
                else
                {
                    Stop();
                }
            }
        }

        /// <summary>The duration in the movie header (moov/mvhd) of the MP4 boxes between start and end, or 0.</summary>
        static double Mp4Duration(byte[] d, int start, int end)
        {
            // Only a top-level moov holding an mvhd is found, and a size field below 8 (the forms
            // for a 64-bit size or a box running to the file's end) ends the search with 0; such a
            // file gets length 0, where Unity would report the clip's duration, and Tick then
            // stops it on its first active frame even when isLooping is set.
            for (int i = start; i + 8 <= end;)
            {
                int size = (int)BigEndian(d, i, 4);
                string type = Encoding.ASCII.GetString(d, i + 4, 4);
                if (size < 8 || i + size > end)
                {
                    return 0.0;
                }
                if (type == "moov")
                {
                    return Mp4Duration(d, i + 8, i + size);
                }
                if (type == "mvhd")
                {
                    bool wide = d[i + 8] == 1;
                    int scale = i + (wide ? 28 : 20);
                    ulong units = BigEndian(d, scale + 4, wide ? 8 : 4);
                    ulong perSecond = BigEndian(d, scale, 4);
                    return perSecond > 0 ? (double)units / perSecond : 0.0;
                }
                i += size;
            }
            return 0.0;
        }

        static ulong BigEndian(byte[] d, int at, int count)
        {
            ulong v = 0;
            for (int k = 0; k < count && at + k < d.Length; k++)
            {
                v = v << 8 | d[at + k];
            }
            return v;
        }
    }
}
