using System;
using UnityEngine;

namespace _Miveno.Scripts.Chatbots.Tts
{
    /// <summary>
    /// Text to speech for the avatars (ElevenLabs or OpenAI voice, see TtsProviderSelector):
    /// streamed into an AudioSource, or as a clip with its mp3 bytes. Callers use Instance
    /// unchecked, so the scene must hold one. The providers are a later job.
    /// </summary>
    public class TtsService : MonoBehaviour
    {
        public static TtsService Instance;

        private void Awake() { Instance = this; }

        /// <summary>True once a provider can speak.</summary>
        public bool IsConfigured() => false;

        /// <summary>Speaks <paramref name="text"/> into <paramref name="target"/>.</summary>
        public void StreamSpeech(string text, string elevenLabsVoiceId, string openAiVoiceId, AudioSource target,
            Action onStart, Action onPlaybackStart, Action<string> onError) { }

        /// <summary>Synthesizes <paramref name="text"/>: onSuccess(clip, mp3 bytes), or onError.</summary>
        public void GenerateSpeechWithBytes(string text, string elevenLabsVoiceId, string openAiVoiceId,
            Action<AudioClip, byte[]> onSuccess, Action<string> onError) { }
    }
}
