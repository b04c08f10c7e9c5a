// Stand-in of Unity's texture and audio requests (UnityEngine.Networking): textures are decoded with ImageConversion,
// audio (WAV, MP3) into an AudioClip.
namespace UnityEngine.Networking
{
    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    /// <summary>Buffers the body and decodes it into a Texture2D when complete.</summary>
    public partial class DownloadHandlerTexture : DownloadHandler
    {
        readonly System.IO.MemoryStream m_buffer = new System.IO.MemoryStream();

        public DownloadHandlerTexture() : this(true)
        {
        }

        /// <summary>
        /// This stub ignores the readable flag, so the texture is never made non-readable as it
        /// would be in Unity.
        /// </summary>
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture { get; private set; }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            m_buffer.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData() => m_buffer.ToArray();

        protected override void CompleteContent()
        {
            Texture2D t = new Texture2D(2, 2);
            if (m_buffer.Length > 0 && t.LoadImage(m_buffer.ToArray()))
            {
                texture = t;
            }
            else
            {
                error = "Failed to decode texture";
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static partial class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }

    /// <summary>Buffers the body and decodes it (WAV or MP3, as the audio type says) into an AudioClip when complete.</summary>
    public partial class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly System.IO.MemoryStream m_buffer = new System.IO.MemoryStream();

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            this.audioType = audioType;
        }

        public AudioType audioType { get; }
        /// <summary>
        /// This stub only stores streamAudio and compressed. Unity uses them to stream the clip
        /// during download and to keep it compressed in memory.
        /// </summary>
        public bool streamAudio { get; set; }
        public bool compressed { get; set; }
        public AudioClip audioClip { get; private set; }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            m_buffer.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData() => m_buffer.ToArray();

        protected override void CompleteContent()
        {
            byte[] bytes = m_buffer.ToArray();
            // This stub decodes only WAV and MPEG. Other types, such as OGGVORBIS, give a null
            // clip and an error here, though Unity decodes them.
            audioClip = audioType == AudioType.WAV ? AudioClip.FromWav("", bytes) : audioType == AudioType.MPEG ? AudioClip.FromMp3("", bytes) : null;
            if (audioClip == null)
            {
                error = "Failed to decode audio (" + audioType + ")";
            }
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }
}
