/*
 * Turns a recorded microphone clip into text through a speech-to-text HTTP endpoint.
 * TranscribeAudio starts a coroutine that encodes the requested part of the clip as a 16-bit PCM
 * WAV, posts it as a multipart form with model and language fields and a bearer key, then hands
 * the parsed text or an error string to the callbacks. The WAV is built in memory by Wav, which
 * writes the standard 44-byte header followed by the samples.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace _Miveno.Scripts.Chatbots
{
    /// <summary>
    /// Speech to text of a recorded microphone clip: the recording goes as a 16-bit WAV to OpenAI's
    /// transcription endpoint (multipart "file", "model", "language"), which answers {"text"}.
    /// </summary>
    public class OpenAIAudioClient : MonoBehaviour
    {
        public static OpenAIAudioClient Instance;

        [SerializeField] private string baseUrl;
        [SerializeField] private string apiKey;
        /// <summary>
        /// Sent as the form's "model" field with every request.
        /// </summary>
        [SerializeField] private string model = "whisper-1";
        /// <summary>
        /// Sent as the form's "language" field.
        /// </summary>
        [SerializeField] private string language = "de";

        private void Awake() { Instance = this; }

        /// <summary>Transcribes the first <paramref name="sampleCount"/> samples of <paramref name="clip"/>.</summary>
        public void TranscribeAudio(AudioClip clip, int sampleCount, Action<string> onText, Action<string> onError)
        {
            StartCoroutine(Transcribe(clip, sampleCount, onText, onError));
        }

        private IEnumerator Transcribe(AudioClip clip, int sampleCount, Action<string> onText, Action<string> onError)
        {
            var form = new WWWForm();
            form.AddBinaryData("file", Wav(clip, sampleCount), "recording.wav", "audio/wav");
            form.AddField("model", model);
            form.AddField("language", language);
            using (UnityWebRequest request = UnityWebRequest.Post(baseUrl + "/v1/audio/transcriptions", form))
            {
                request.SetRequestHeader("Authorization", "Bearer " + apiKey);
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                    onError?.Invoke(request.error + " " + request.downloadHandler.text);
                else
                    onText?.Invoke(JsonUtility.FromJson<Transcription>(request.downloadHandler.text).text);
            }
        }

        /// <summary>The clip's first sampleCount sample frames as a 16-bit PCM WAV file.</summary>
        private static byte[] Wav(AudioClip clip, int sampleCount)
        {
            // sampleCount counts frames, so the buffer holds frames times channels; the clamp
            // keeps it between 0 and the clip's length, and a negative count gives a header with
            // no data.
            var samples = new float[Mathf.Clamp(sampleCount, 0, clip.samples) * clip.channels];
            clip.GetData(samples, 0);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // RIFF size is the 36 header bytes after this field plus the data; for 16000 mono
                // frames, data is 32000 bytes and this is 32036.
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // 16 is the fmt chunk's size and the following 1 marks uncompressed PCM.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)clip.channels);
                writer.Write(clip.frequency);
                // Byte rate is frequency times channels times 2 bytes; at 16000 Hz mono that is
                // 32000, and the block alignment below is 2.
                writer.Write(clip.frequency * clip.channels * 2);
                writer.Write((short)(clip.channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (float sample in samples)
                    writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
                return stream.ToArray();
            }
        }

        [Serializable]
        private class Transcription
        {
            public string text;
        }
    }
}
