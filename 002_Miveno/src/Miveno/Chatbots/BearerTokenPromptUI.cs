using System;
using UnityEngine;

namespace Miveno.Chatbots
{
    /// <summary>
    /// Popup that asks the player for the KI-Assistent token before a team or character chat
    /// (hosting a <see cref="BearerTokenEntryController"/> in Popup mode); the callback runs once
    /// a valid token is saved. The popup itself is a later job.
    /// </summary>
    public class BearerTokenPromptUI : MonoBehaviour
    {
        public static BearerTokenPromptUI Instance;

        private void Awake() { Instance = this; }

        public void PromptForTeam(string teamId, Action onSaved) { }

        public void PromptForCharacter(string characterId, Action onSaved) { }

        /// <summary>Asks again after the stored token was rejected; <paramref name="retry"/> may be null.</summary>
        public void PromptReentryForTeam(string teamId, string message, Action retry) { }
    }
}
