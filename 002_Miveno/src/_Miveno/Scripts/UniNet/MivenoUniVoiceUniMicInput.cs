using System;
using Adrenak.UniVoice;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// The voice chat's microphone input: records the chosen UniMic device and hands the audio to
    /// the chatroom agent in segments. Device index 0 is the system default, k is device k-1.
    /// </summary>
    public class MivenoUniVoiceUniMicInput : IAudioInput
    {
        /// <summary>Raised with the segment index and its samples.</summary>
        public event Action<int, float[]> OnSegmentReady;

        public int DeviceIndex { get; }
        public int Frequency { get; }
        public int ChannelCount => 1;
        /// <summary>VoiceChatSettings.SampleSize.</summary>
        public int SampleSize { get; }

        public MivenoUniVoiceUniMicInput(int deviceIndex, int frequency, int sampleSize)
        {
            DeviceIndex = deviceIndex;
            Frequency = frequency;
            SampleSize = sampleSize;
        }

        public void Dispose()
        {
        }
    }
}
