using UnityEngine;

namespace KIAssistent
{
    /// <summary>Settings asset of the KI-Assistent chat.</summary>
    public class KIAssistentConfig : ScriptableObject
    {
        /// <summary>Character used when no conversation partner names one (also the token check's fallback).</summary>
        public string defaultCharacterId;
    }
}
