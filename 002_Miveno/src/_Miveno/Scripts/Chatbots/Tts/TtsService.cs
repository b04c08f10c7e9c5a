using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Miveno.Chatbots.Team.Core;
using Miveno.Chatbots.Tts.Core;
using UnityEngine;
using UnityEngine.Networking;
using WebSocketSharp;

namespace _Miveno.Scripts.Chatbots.Tts
{
    /// <summary>
    /// Text to speech for the avatars (ElevenLabs or OpenAI voice, see TtsProviderSelector):
    /// streamed into an AudioSource, or as a clip with its mp3 bytes. Callers use Instance
    /// unchecked, so the scene must hold one.
    /// The stream speaks the reply in TtsTextChunker chunks as 24 kHz PCM into a PcmStreamBuffer
    /// that the target's TtsStreamOutput plays: ElevenLabs over its stream-input WebSocket,
    /// OpenAI one "pcm" request a chunk, so the voice starts with the first sentence.
    /// </summary>
    public class TtsService : MonoBehaviour
    {
        public static TtsService Instance;

        /// <summary>Rate of the PCM both providers stream.</summary>
        public const int PcmRate = 24000;
        private const int ChunkLength = 200;

        [Header("OpenAI")]
        [SerializeField] private string openAiBaseUrl;
        [SerializeField] private string openAiApiKey;
        [SerializeField] private string openAiModel = "tts-1";
        [SerializeField] private string defaultOpenAiVoice = "alloy";

        [Header("ElevenLabs")]
        [SerializeField] private string elevenLabsBaseUrl;
        [SerializeField] private string elevenLabsApiKey;
        [SerializeField] private string elevenLabsModel = "eleven_multilingual_v2";
        [SerializeField] private string defaultElevenLabsVoice;

        private void Awake() { Instance = this; }

        /// <summary>True once a provider can speak.</summary>
        public bool IsConfigured() => !string.IsNullOrEmpty(openAiApiKey) || !string.IsNullOrEmpty(elevenLabsApiKey);

        /// <summary>
        /// Speaks <paramref name="text"/> into <paramref name="target"/>: onStart when the first
        /// audio arrived and the source starts, onPlaybackStart once it is heard, onError when no
        /// speech came. A new stream on the same source replaces the one it played.
        /// </summary>
        public void StreamSpeech(string text, string elevenLabsVoiceId, string openAiVoiceId, AudioSource target,
            Action onStart, Action onPlaybackStart, Action<string> onError)
        {
            var output = target.GetComponent<TtsStreamOutput>() ?? target.gameObject.AddComponent<TtsStreamOutput>();
            var buffer = new PcmStreamBuffer(PcmRate);
            output.Begin(buffer);
            string error = null;
            Action<string> fail = message =>
            {
                error = error ?? message;
                buffer.Complete();
            };

            List<string> chunks = TtsTextChunker.Split(text, ChunkLength);
            string elevenVoice = TtsProviderSelector.ResolveElevenVoice(elevenLabsVoiceId, defaultElevenLabsVoice);
            if (TtsProviderSelector.Choose(!string.IsNullOrEmpty(elevenLabsApiKey), elevenVoice) == TtsProvider.ElevenLabs)
                StreamElevenLabs(chunks, elevenVoice, buffer, fail);
            else
                StartCoroutine(StreamOpenAi(chunks, TtsProviderSelector.ResolveOpenAiVoice(openAiVoiceId, defaultOpenAiVoice), buffer, fail));
            StartCoroutine(Play(target, output, buffer, () => error, onStart, onPlaybackStart, onError));
        }

        /// <summary>Synthesizes <paramref name="text"/>: onSuccess(clip, mp3 bytes), or onError.</summary>
        public void GenerateSpeechWithBytes(string text, string elevenLabsVoiceId, string openAiVoiceId,
            Action<AudioClip, byte[]> onSuccess, Action<string> onError)
        {
            StartCoroutine(GenerateSpeech(text, elevenLabsVoiceId, openAiVoiceId, onSuccess, onError));
        }

        private IEnumerator GenerateSpeech(string text, string elevenLabsVoiceId, string openAiVoiceId,
            Action<AudioClip, byte[]> onSuccess, Action<string> onError)
        {
            string elevenVoice = TtsProviderSelector.ResolveElevenVoice(elevenLabsVoiceId, defaultElevenLabsVoice);
            byte[] mp3;
            using (UnityWebRequest request = SpeechRequest(text, elevenVoice,
                       TtsProviderSelector.ResolveOpenAiVoice(openAiVoiceId, defaultOpenAiVoice), "mp3"))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    onError?.Invoke(Describe(request));
                    yield break;
                }
                mp3 = request.downloadHandler.data;
            }

            // The clip is decoded from a file, as Unity decodes MP3 only through a request.
            string path = Path.Combine(Application.temporaryCachePath, "tts_" + Guid.NewGuid().ToString("N") + ".mp3");
            File.WriteAllBytes(path, mp3);
            using (UnityWebRequest clipRequest = UnityWebRequestMultimedia.GetAudioClip("file://" + path, AudioType.MPEG))
            {
                yield return clipRequest.SendWebRequest();
                File.Delete(path);
                AudioClip clip = clipRequest.result == UnityWebRequest.Result.Success ? DownloadHandlerAudioClip.GetContent(clipRequest) : null;
                if (clip == null)
                    onError?.Invoke("Die Sprachausgabe ließ sich nicht lesen: " + clipRequest.error);
                else
                    onSuccess?.Invoke(clip, mp3);
            }
        }

        /// <summary>Starts the source once audio is there and stops it when the stream has played out.</summary>
        private IEnumerator Play(AudioSource target, TtsStreamOutput output, PcmStreamBuffer buffer, Func<string> error,
            Action onStart, Action onPlaybackStart, Action<string> onError)
        {
            while (buffer.Available == 0 && !buffer.IsComplete)
                yield return null;
            if (output.Buffer != buffer)
                yield break;
            if (buffer.Available == 0)
            {
                output.Begin(null);
                onError?.Invoke(error() ?? "Die Sprachausgabe blieb stumm.");
                yield break;
            }
            onStart?.Invoke();
            target.Play();
            while (!output.Heard && output.Buffer == buffer && target.isPlaying)
                yield return null;
            if (output.Heard)
                onPlaybackStart?.Invoke();
            while (!buffer.IsDrained && output.Buffer == buffer && target.isPlaying)
                yield return null;
            if (output.Buffer == buffer)
            {
                output.Begin(null);
                target.Stop();
            }
        }

        /// <summary>OpenAI: one request a chunk, in order, each chunk's PCM appended as it arrives.</summary>
        private IEnumerator StreamOpenAi(List<string> chunks, string voice, PcmStreamBuffer buffer, Action<string> fail)
        {
            foreach (string chunk in chunks)
            {
                using (UnityWebRequest request = SpeechRequest(chunk, "", voice, "pcm"))
                {
                    yield return request.SendWebRequest();
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        fail(Describe(request));
                        yield break;
                    }
                    WritePcm(buffer, request.downloadHandler.data);
                }
            }
            buffer.Complete();
        }

        /// <summary>
        /// ElevenLabs' stream-input WebSocket: the chunks go out as text messages and the PCM comes
        /// back in frames ({"audio": base64, "isFinal"}) on the socket's thread until the service closes it.
        /// </summary>
        private void StreamElevenLabs(List<string> chunks, string voice, PcmStreamBuffer buffer, Action<string> fail)
        {
            string url = elevenLabsBaseUrl.Replace("https://", "wss://").Replace("http://", "ws://")
                         + "/v1/text-to-speech/" + Uri.EscapeDataString(voice) + "/stream-input?model_id="
                         + elevenLabsModel + "&output_format=pcm_" + PcmRate;
            var socket = new WebSocket(url);
            socket.OnOpen += (s, e) =>
            {
                socket.Send(JsonUtility.ToJson(new StreamText { text = " ", xi_api_key = elevenLabsApiKey }));
                foreach (string chunk in chunks)
                    socket.Send(JsonUtility.ToJson(new StreamText { text = chunk + " " }));
                socket.Send(JsonUtility.ToJson(new StreamText { text = "" }));
            };
            socket.OnMessage += (s, e) =>
            {
                var frame = JsonUtility.FromJson<StreamFrame>(e.Data);
                if (!string.IsNullOrEmpty(frame.audio))
                    WritePcm(buffer, Convert.FromBase64String(frame.audio));
                if (!string.IsNullOrEmpty(frame.error))
                    fail("ElevenLabs: " + frame.message);
            };
            socket.OnError += (s, e) => fail("ElevenLabs: " + e.Message);
            socket.OnClose += (s, e) => buffer.Complete();
            // Connect blocks until the socket is open (and sends from OnOpen), so it runs off the main thread;
            // the service closes the socket after the final frame.
            System.Threading.Tasks.Task.Run(() => socket.Connect());
        }

        /// <summary>The request for the chosen provider's speech in "mp3" or raw "pcm" (OpenAI; ElevenLabs streams PCM over its WebSocket).</summary>
        private UnityWebRequest SpeechRequest(string text, string elevenVoice, string openAiVoice, string format)
        {
            bool eleven = TtsProviderSelector.Choose(!string.IsNullOrEmpty(elevenLabsApiKey), elevenVoice) == TtsProvider.ElevenLabs;
            string url = eleven
                ? elevenLabsBaseUrl + "/v1/text-to-speech/" + Uri.EscapeDataString(elevenVoice) + "?output_format=mp3_44100_128"
                : openAiBaseUrl + "/v1/audio/speech";
            string body = eleven
                ? JsonUtility.ToJson(new ElevenLabsSpeech { text = text, model_id = elevenLabsModel })
                : JsonUtility.ToJson(new OpenAiSpeech { model = openAiModel, input = text, voice = openAiVoice, response_format = format });
            var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)));
            request.SetRequestHeader("Content-Type", "application/json");
            if (eleven)
                request.SetRequestHeader("xi-api-key", elevenLabsApiKey);
            else
                request.SetRequestHeader("Authorization", "Bearer " + openAiApiKey);
            return request;
        }

        /// <summary>"HTTP 401: {"detail":"Invalid API key"}", or the request's error when no answer came.</summary>
        public static string Describe(UnityWebRequest request) =>
            request.responseCode > 0 ? "HTTP " + request.responseCode + ": " + request.downloadHandler.text : request.error;

        /// <summary>Raw s16le PCM into the buffer as floats.</summary>
        private static void WritePcm(PcmStreamBuffer buffer, byte[] pcm)
        {
            var samples = new float[pcm.Length / 2];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (short)(pcm[2 * i] | pcm[2 * i + 1] << 8) / 32768f;
            buffer.Write(samples, samples.Length);
        }

        [Serializable]
        private class OpenAiSpeech
        {
            public string model;
            public string input;
            public string voice;
            public string response_format;
        }

        [Serializable]
        private class ElevenLabsSpeech
        {
            public string text;
            public string model_id;
        }

        [Serializable]
        private class StreamText
        {
            public string text;
            public string xi_api_key;
        }

        [Serializable]
        private class StreamFrame
        {
            public string audio;
            public string error;
            public string message;
        }
    }
}
