using UnityEngine;

namespace KIAssistent
{
    /// <summary>Settings asset of the KI-Assistent chat.</summary>
    public class KIAssistentConfig : ScriptableObject
    {
        /// <summary>Address of the chatbot service (scheme, host and port, no trailing slash).</summary>
        public string apiBaseUrl;

        /// <summary>Character used when no conversation partner names one (also the token check's fallback).</summary>
        public string defaultCharacterId;
    }
}
