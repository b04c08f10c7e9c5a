using System;
using UnityEngine;

namespace _Miveno.Scripts.Chatbots
{
    /// <summary>Speech to text of a recorded microphone clip. The request is a later job.</summary>
    public class OpenAIAudioClient : MonoBehaviour
    {
        public static OpenAIAudioClient Instance;

        private void Awake() { Instance = this; }

        /// <summary>Transcribes the first <paramref name="sampleCount"/> samples of <paramref name="clip"/>.</summary>
        public void TranscribeAudio(AudioClip clip, int sampleCount, Action<string> onText, Action<string> onError) { }
    }
}
