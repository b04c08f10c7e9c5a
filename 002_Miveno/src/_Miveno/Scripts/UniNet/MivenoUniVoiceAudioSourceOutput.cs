using Adrenak.UniVoice;
using Miveno.Chatbots.Tts.Core;
using UnityEngine;
using _Miveno.Scripts.VoiceChat;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// Plays one peer's voice through an AudioSource on its own GameObject (VoiceChatManager parents
    /// it to the peer's player and sets its mixer group and spatial blend).
    /// </summary>
    public class MivenoUniVoiceAudioSourceOutput : MonoBehaviour, IAudioOutput
    {
        public AudioSource AudioSource { get; private set; }

        /// <summary>The received samples not yet played; the AudioSource's streamed clip reads from it.</summary>
        private readonly PcmStreamBuffer buffer = new PcmStreamBuffer();

        /// <summary>
        /// Plays a received segment: its samples queue behind those still playing. The first segment (or one of
        /// another format) makes the looping streamed clip, which plays silence while nothing is queued.
        /// </summary>
        public void Feed(ChatroomAudioSegment segment)
        {
            AudioClip clip = AudioSource.clip;
            if (clip == null || clip.frequency != segment.frequency || clip.channels != segment.channelCount)
            {
                AudioSource.clip = AudioClip.Create("UniVoice", segment.frequency, segment.channelCount, segment.frequency, true,
                    data => buffer.Read(data, data.Length));
                AudioSource.loop = true;
            }
            buffer.Write(segment.samples, segment.samples.Length);
            if (!AudioSource.isPlaying)
            {
                AudioSource.Play();
            }
        }

        public void Dispose()
        {
            if (this != null)
                Destroy(gameObject);
        }

        /// <summary>
        /// Makes a new output with its AudioSource for each peer that joins.
        /// </summary>
        public class Factory : IAudioOutputFactory
        {
            public IAudioOutput Create(int frequency, int channelCount, int segmentLength)
            {
                var output = new GameObject("UniVoiceAudioSourceOutput").AddComponent<MivenoUniVoiceAudioSourceOutput>();
                output.AudioSource = output.gameObject.AddComponent<AudioSource>();
                output.AudioSource.spatialBlend = 1f;
                RoomAudioRange.Apply(output.AudioSource);
                return output;
            }
        }
    }
}
