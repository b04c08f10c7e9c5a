using System;
using System.Collections;
using System.Text;
using Miveno.Chatbots.Team.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace KIAssistent
{
    /// <summary>
    /// Client of the KI-Assistent chat API for a single character: one streamed reply per message.
    /// POST {apiBaseUrl}/v1/characters/{id}/chat/stream with the player's Bearer token answers
    /// with server-sent events ("chunk" text, then "done" with the full text and token usage, or
    /// "error"); the session the service keeps the conversation under comes in X-Session-Id.
    /// Callbacks run on the main thread.
    /// </summary>
    public class KIAssistentClient : MonoBehaviour
    {
        public static KIAssistentClient Instance;

        [SerializeField] private KIAssistentConfig config;

        private void Awake() { Instance = this; }

        /// <summary>The configured default character, or null.</summary>
        public string GetDefaultCharacterId() => config != null ? config.defaultCharacterId : null;

        /// <summary>A new id for one conversation.</summary>
        public string GenerateSessionId() => Guid.NewGuid().ToString();

        /// <summary>
        /// Sends a message to the character: onChunk per streamed piece, then
        /// onComplete(fullText, usage, issuedSessionId), or onError with the error text.
        /// </summary>
        public void SendMessageStreaming(string characterId, string message, string sessionId,
            Action<string> onChunk, Action<string, TokenUsage, string> onComplete, Action<string> onError)
        {
            StartCoroutine(Stream(characterId, message, sessionId, onChunk, onComplete, onError));
        }

        private IEnumerator Stream(string characterId, string message, string sessionId,
            Action<string> onChunk, Action<string, TokenUsage, string> onComplete, Action<string> onError)
        {
            TeamSSEEvent done = null;
            string failure = null;
            var events = new EventLines(line =>
            {
                if (!TeamStreamParser.TryParseEventLine(line, out TeamSSEEvent evt))
                    return;
                if (evt.type == "chunk")
                    onChunk?.Invoke(evt.text);
                else if (evt.type == "done")
                    done = evt;
                else if (evt.type == "error")
                    failure = evt.message;
            });
            byte[] body = Encoding.UTF8.GetBytes(JsonUtility.ToJson(new ChatRequest { message = message, session_id = sessionId }));
            using (var request = new UnityWebRequest(config.apiBaseUrl + "/v1/characters/" + Uri.EscapeDataString(characterId) + "/chat/stream",
                       UnityWebRequest.kHttpVerbPOST, events, new UploadHandlerRaw(body)))
            {
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("Accept", "text/event-stream");
                request.SetRequestHeader("Authorization", "Bearer " + PlayerTokenStore.Default.CurrentToken);
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                    onError?.Invoke(Detail(request));
                else if (failure != null || done == null)
                    onError?.Invoke(failure ?? "Die Antwort brach ab.");
                else
                    onComplete?.Invoke(done.full_text, Usage(done.token_usage), request.GetResponseHeader("X-Session-Id"));
            }
        }

        /// <summary>The service's "detail" with the status, e.g. "Invalid API key (HTTP 401)", else the request's error.</summary>
        private static string Detail(UnityWebRequest request)
        {
            string detail = Miveno.Chatbots.TokenValidator.Detail(request);
            return detail != null ? detail + " (HTTP " + request.responseCode + ")" : request.error;
        }

        private static TokenUsage Usage(TeamTokenUsage usage) => usage == null ? null : new TokenUsage
        {
            provider = usage.provider, input_tokens = usage.input_tokens, output_tokens = usage.output_tokens,
            total_tokens = usage.total_tokens, model = usage.model
        };

        [Serializable]
        private class ChatRequest
        {
            public string message;
            public string session_id;
        }
    }
}
