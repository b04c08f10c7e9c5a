using System;
using UnityEngine;

namespace Miveno.Chatbots
{
    /// <summary>
    /// Checks a not yet saved token against the server for a team or a character. The server
    /// round trip is a later job.
    /// </summary>
    public class TokenValidator : MonoBehaviour
    {
        public static TokenValidator Instance;

        private void Awake() { Instance = this; }

        public void ValidateTeam(string token, string teamId, Action onAccepted, Action<string> onRejected) { }

        public void ValidateCharacter(string token, string characterId, Action onAccepted, Action<string> onRejected) { }
    }
}
