using Adrenak.UniVoice;
using UnityEngine;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// Plays one peer's voice through an AudioSource on its own GameObject (VoiceChatManager parents
    /// it to the peer's player and sets its mixer group and spatial blend).
    /// </summary>
    public class MivenoUniVoiceAudioSourceOutput : MonoBehaviour, IAudioOutput
    {
        public AudioSource AudioSource { get; private set; }

        /// <summary>Plays a received segment.</summary>
        public void Feed(ChatroomAudioSegment segment)
        {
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
                return output;
            }
        }
    }
}
