using System;
using Miveno.Chatbots.Team.Core;
using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Client of the chatbot team API (team info, streamed team turns), sending the player's token.
    /// Callbacks run on the main thread. The requests themselves are a later job.
    /// </summary>
    public class KITeamClient : MonoBehaviour, IKITeamClient
    {
        public static KITeamClient Instance;

        private void Awake() { Instance = this; }

        public bool IsConfigured() => false;

        public string GenerateSessionId() => Guid.NewGuid().ToString();

        public void GetTeamInfo(string teamId, Action<TeamInfo> onSuccess, Action<string> onError) { }

        public void SendTeamQueryStreaming(string teamId, string sessionId, string message,
            Action<TeamSSEEvent> onTurnStart, Action<TeamSSEEvent> onTurnChunk, Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone, Action<string> onError) { }
    }
}
