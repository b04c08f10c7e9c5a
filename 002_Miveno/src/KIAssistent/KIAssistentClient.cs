using System;
using UnityEngine;

namespace KIAssistent
{
    /// <summary>
    /// Client of the KI-Assistent chat API for a single character: one streamed reply per message.
    /// Callbacks run on the main thread. The requests themselves are a later job.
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
        }
    }
}
