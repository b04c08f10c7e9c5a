using System;
using Adrenak.UniMic;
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

        private readonly Mic mic;

        /// <summary>Starts recording at once, in segments of sampleSize milliseconds.</summary>
        public MivenoUniVoiceUniMicInput(int deviceIndex, int frequency, int sampleSize)
        {
            DeviceIndex = deviceIndex;
            Frequency = frequency;
            SampleSize = sampleSize;

            mic = Mic.Instance;
            // The saved index counts "(System Default)" as 0, which UniMic's first device stands for.
            mic.SetDeviceIndex(Math.Max(0, deviceIndex - 1));
            mic.OnSampleReady += ForwardSegment;
            mic.StartRecording(frequency, sampleSize);
        }

        private void ForwardSegment(int segmentIndex, float[] samples)
        {
            OnSegmentReady?.Invoke(segmentIndex, samples);
        }

        public void Dispose()
        {
            if (mic != null)
            {
                mic.OnSampleReady -= ForwardSegment;
                mic.StopRecording();
            }
        }
    }
}
