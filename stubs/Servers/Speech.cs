// Stand-in of the speech services the avatars use: text to speech in the request shapes of both
// providers (OpenAI's /v1/audio/speech, ElevenLabs' /v1/text-to-speech/{voice} and its
// stream-input WebSocket with PCM frames), spoken for real by Debian's espeak-ng (MP3 by lame),
// and speech to text (/v1/audio/transcriptions), whose answer describes the recording it gets.
// Any non-empty API key is accepted.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MivenoServers
{
    public partial class ServerStandIn
    {
        /// <summary>The rate of the PCM the services send (OpenAI's "pcm", ElevenLabs' "pcm_24000").</summary>
        private const int PcmRate = 24000;

        private static readonly string[] FemaleVoices = { "alloy", "nova", "shimmer", "coral", "sage" };
        private static readonly string[] MaleVoices = { "echo", "fable", "onyx", "ash", "ballad", "verse" };

        private void MapSpeech(WebApplication app)
        {
            // WebSockets are on for the relay (MapRelay).
            app.MapPost("/v1/audio/speech", OpenAiSpeech);
            app.MapPost("/v1/text-to-speech/{voice}", ElevenLabsSpeech);
            app.Map("/v1/text-to-speech/{voice}/stream-input", ElevenLabsStream);
            app.MapPost("/v1/audio/transcriptions", Transcribe);
        }

        /// <summary>OpenAI: Bearer key, {model, input, voice, response_format: mp3 | pcm | wav}.</summary>
        private async Task OpenAiSpeech(HttpContext ctx)
        {
            JsonObject body = await ReadBody(ctx.Request);
            string input = Str(body, "input");
            if (!HasBearer(ctx) || string.IsNullOrWhiteSpace(input))
            {
                await OpenAiRefused(ctx, "'input' is required.");
                return;
            }
            await WriteAudio(ctx, Speak(input, Str(body, "voice")), Str(body, "response_format") ?? "mp3");
        }

        /// <summary>ElevenLabs: xi-api-key, {text, model_id}, ?output_format=mp3_44100_128 | pcm_24000.</summary>
        private async Task ElevenLabsSpeech(HttpContext ctx)
        {
            JsonObject body = await ReadBody(ctx.Request);
            string text = Str(body, "text");
            if (string.IsNullOrEmpty(ctx.Request.Headers["xi-api-key"]) || string.IsNullOrWhiteSpace(text))
            {
                await Write(ctx, 401, new JsonObject { ["detail"] = new JsonObject { ["status"] = "invalid_api_key" } });
                return;
            }
            string format = ctx.Request.Query["output_format"];
            await WriteAudio(ctx, Speak(text, ctx.Request.RouteValues["voice"] as string),
                format != null && format.StartsWith("pcm") ? "pcm" : "mp3");
        }

        /// <summary>
        /// ElevenLabs' stream-input WebSocket: text messages {"text", "xi_api_key" in the first},
        /// {"text": ""} ends the input. Each text is spoken as it comes and sent back as PCM frames
        /// {"audio": base64 s16le 24 kHz, "isFinal": false}, then {"isFinal": true}.
        /// </summary>
        private async Task ElevenLabsStream(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            string voice = ctx.Request.RouteValues["voice"] as string;
            using (WebSocket socket = await ctx.WebSockets.AcceptWebSocketAsync())
            {
                bool authorized = false;
                string message;
                while ((message = await Receive(socket)) != null)
                {
                    JsonObject msg = JsonNode.Parse(message) as JsonObject;
                    authorized |= !string.IsNullOrEmpty(Str(msg, "xi_api_key"));
                    string text = Str(msg, "text") ?? "";
                    if (!authorized)
                    {
                        await Send(socket, new JsonObject { ["message"] = "invalid_api_key", ["error"] = "invalid_api_key" });
                        break;
                    }
                    if (text.Length == 0)
                    {
                        await Send(socket, new JsonObject { ["isFinal"] = true });
                        break;
                    }
                    if (text.Trim().Length == 0)
                    {
                        continue;
                    }
                    byte[] pcm = Pcm(Speak(text, voice));
                    // Frames of a quarter second, as a speech service sends them while it speaks.
                    for (int at = 0; at < pcm.Length; at += PcmRate / 2)
                    {
                        byte[] frame = pcm.Skip(at).Take(PcmRate / 2).ToArray();
                        await Send(socket, new JsonObject { ["audio"] = Convert.ToBase64String(frame), ["isFinal"] = false });
                    }
                }
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
        }

        /// <summary>
        /// OpenAI: multipart "file" (a WAV) and "model". The text counts the words heard in the
        /// recording (sounds between pauses) and gives its length.
        /// </summary>
        private async Task Transcribe(HttpContext ctx)
        {
            IFormFile file = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files["file"] : null;
            if (!HasBearer(ctx) || file == null)
            {
                await OpenAiRefused(ctx, "'file' is required.");
                return;
            }
            byte[] wav;
            using (MemoryStream ms = new MemoryStream())
            {
                await file.CopyToAsync(ms);
                wav = ms.ToArray();
            }
            (short[] samples, int rate) = ReadWav(wav);
            int window = Math.Max(1, rate / 50), words = 0, quiet = 99;
            for (int at = 0; at + window <= samples.Length; at += window)
            {
                double energy = 0;
                for (int i = at; i < at + window; i++)
                {
                    energy += (double)samples[i] * samples[i];
                }
                bool loud = Math.Sqrt(energy / window) > 1000;
                words += loud && quiet >= 2 ? 1 : 0;
                quiet = loud ? 0 : quiet + 1;
            }
            string text = words == 0 ? "" : string.Format(System.Globalization.CultureInfo.GetCultureInfo("de-DE"),
                "Gesprochene Frage mit {0} {1} in {2:0.0} Sekunden", words, words == 1 ? "Wort" : "Wörtern", (double)samples.Length / rate);
            await Write(ctx, 200, new JsonObject { ["text"] = text });
        }

        private static bool HasBearer(HttpContext ctx)
        {
            return !string.IsNullOrEmpty(BearerToken(ctx));
        }

        /// <summary>OpenAI's refusal: 401 without a key, else 400 with what is missing.</summary>
        private static Task OpenAiRefused(HttpContext ctx, string missing)
        {
            bool keyed = HasBearer(ctx);
            return Write(ctx, keyed ? 400 : 401, new JsonObject { ["error"] = new JsonObject {
                ["message"] = keyed ? missing : "Incorrect API key provided." } });
        }

        /// <summary>The text spoken in German by espeak-ng, as WAV (22.05 kHz, 16 bit, mono).</summary>
        private static byte[] Speak(string text, string voice)
        {
            // OpenAI's voices by their sound; another voice id (ElevenLabs) by its length.
            bool female = FemaleVoices.Contains(voice) || (!MaleVoices.Contains(voice) && (voice ?? "").Length % 2 == 1);
            return Run("espeak-ng", "-v de+" + (female ? "f3" : "m3") + " -s 160 --stdin --stdout", Encoding.UTF8.GetBytes(text));
        }

        private static async Task WriteAudio(HttpContext ctx, byte[] wav, string format)
        {
            byte[] bytes = format == "pcm" ? Pcm(wav) : format == "wav" ? wav : Run("lame", "--quiet - -", wav);
            ctx.Response.ContentType = format == "pcm" ? "audio/pcm" : format == "wav" ? "audio/wav" : "audio/mpeg";
            await ctx.Response.Body.WriteAsync(bytes);
        }

        /// <summary>A WAV's samples as raw s16le mono PCM at 24 kHz (linear resampling).</summary>
        private static byte[] Pcm(byte[] wav)
        {
            (short[] samples, int rate) = ReadWav(wav);
            int count = (int)((long)samples.Length * PcmRate / rate);
            byte[] pcm = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                double at = (double)i * rate / PcmRate;
                int j = Math.Min((int)at, samples.Length - 1);
                int k = Math.Min(j + 1, samples.Length - 1);
                short s = (short)(samples[j] + (samples[k] - samples[j]) * (at - j));
                pcm[2 * i] = (byte)s;
                pcm[2 * i + 1] = (byte)(s >> 8);
            }
            return pcm;
        }

        /// <summary>The samples (first channel) and rate of a 16-bit PCM WAV; the data runs to the end of the file.</summary>
        private static (short[], int) ReadWav(byte[] wav)
        {
            int at = 12, rate = 22050, channels = 1;
            while (at + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, at, 4);
                int size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, at + 10);
                    rate = BitConverter.ToInt32(wav, at + 12);
                }
                else if (id == "data")
                {
                    int frames = Math.Min((wav.Length - at - 8) / 2, size < 0 ? int.MaxValue : size / 2) / channels;
                    short[] samples = new short[frames];
                    for (int i = 0; i < frames; i++)
                    {
                        samples[i] = BitConverter.ToInt16(wav, at + 8 + i * 2 * channels);
                    }
                    return (samples, rate);
                }
                at += 8 + size;
            }
            return (new short[0], rate);
        }

        /// <summary>Runs a program with the input on its stdin and returns its stdout.</summary>
        private static byte[] Run(string program, string arguments, byte[] input)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments)
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            using (MemoryStream output = new MemoryStream())
            {
                Task copy = process.StandardOutput.BaseStream.CopyToAsync(output);
                process.StandardInput.BaseStream.Write(input, 0, input.Length);
                process.StandardInput.Close();
                copy.Wait();
                process.WaitForExit();
                return output.ToArray();
            }
        }

        private static async Task<string> Receive(WebSocket socket)
        {
            byte[] buffer = new byte[8192];
            using (MemoryStream message = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    message.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }

        private static Task Send(WebSocket socket, JsonObject message)
        {
            return socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString(JsonOptions)), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
