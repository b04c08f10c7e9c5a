// Stand-in of Unity's AudioClip (UnityEngine): interleaved float samples in memory, or pulled from a reader callback
// while a streamed clip plays; WAV and MP3 (NLayer) bytes decode into a clip.
using System;
using System.Collections.Generic;
using System.IO;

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

    public partial class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        float[] m_data = new float[0];
        PCMReaderCallback m_reader;

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            Create(name, lengthSamples, channels, frequency, stream, null);

        /// <summary>A streamed clip with a reader is pulled from it while it plays.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            // Unity rejects a clip whose sample count, channel count or frequency is not above
            // zero, while this stub clamps the length to zero or more and channels to one or more,
            // and keeps any frequency.
            AudioClip clip = new AudioClip
            {
                name = name ?? "",
                samples = Math.Max(0, lengthSamples),
                channels = Math.Max(1, channels),
                frequency = frequency
            };
            if (stream && pcmreadercallback != null)
            {
                clip.m_reader = pcmreadercallback;
                return clip;
            }
            clip.m_data = new float[clip.samples * clip.channels];
            return clip;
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

        /// <summary>The samples a source plays next from position on: the reader's for a streamed clip.</summary>
        internal void Read(int position, float[] buffer)
        {
            if (m_reader != null)
            {
                m_reader(buffer);
            }
            else
            {
                GetData(buffer, position);
            }
        }

        static AudioClip FromSamples(string name, List<float> data, int channels, int frequency)
        {
            AudioClip clip = Create(name, data.Count / channels, channels, frequency, false);
            clip.SetData(data.ToArray(), 0);
            return clip;
        }

        /// <summary>A PCM (8/16/24/32-bit) or float WAV file; null when the bytes are not one.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 12 || System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF")
            {
                return null;
            }
            int format = 0, channels = 0, rate = 0, bits = 0;
            for (int at = 12; at + 8 <= bytes.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, at, 4);
                int size = Math.Min(BitConverter.ToInt32(bytes, at + 4), bytes.Length - at - 8);
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToInt16(bytes, at + 8);
                    channels = BitConverter.ToInt16(bytes, at + 10);
                    rate = BitConverter.ToInt32(bytes, at + 12);
                    bits = BitConverter.ToInt16(bytes, at + 22);
                }
                else if (id == "data" && channels > 0 && bits >= 8)
                {
                    List<float> data = new List<float>();
                    for (int i = at + 8; i + bits / 8 <= at + 8 + size; i += bits / 8)
                    {
                        data.Add(WavSample(bytes, i, bits, format == 3));
                    }
                    return FromSamples(name, data, channels, rate);
                }
                at += 8 + size + (size & 1);
            }
            return null;
        }

        static float WavSample(byte[] b, int i, int bits, bool isFloat)
        {
            switch (bits)
            {
                case 8:
                    return (b[i] - 128) / 128f;
                case 16:
                    return BitConverter.ToInt16(b, i) / 32768f;
                case 24:
                    return (b[i] << 8 | b[i + 1] << 16 | b[i + 2] << 24) / 2147483648f;
                default:
                    return isFloat ? BitConverter.ToSingle(b, i) : BitConverter.ToInt32(b, i) / 2147483648f;
            }
        }

        /// <summary>An MP3 file decoded with NLayer; null when it holds no frame.</summary>
        internal static AudioClip FromMp3(string name, byte[] bytes)
        {
            try
            {
                using (NLayer.MpegFile mp3 = new NLayer.MpegFile(new MemoryStream(bytes)))
                {
                    List<float> data = new List<float>();
                    float[] buffer = new float[8192];
                    int n;
                    while ((n = mp3.ReadSamples(buffer, 0, buffer.Length)) > 0)
                    {
                        data.AddRange(new ArraySegment<float>(buffer, 0, n));
                    }
                    return data.Count > 0 ? FromSamples(name, data, mp3.Channels, mp3.SampleRate) : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
