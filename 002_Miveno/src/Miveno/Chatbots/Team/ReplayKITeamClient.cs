using System;
using Miveno.Chatbots.Team.Core;
using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Team client that replays recorded team streams instead of asking the server (chosen by
    /// TeamConversationController's useReplayClient). The replay is a later job.
    /// </summary>
    public class ReplayKITeamClient : MonoBehaviour, IKITeamClient
    {
        public bool IsConfigured() => false;

        public string GenerateSessionId() => Guid.NewGuid().ToString();

        public void GetTeamInfo(string teamId, Action<TeamInfo> onSuccess, Action<string> onError) { }

        public void SendTeamQueryStreaming(string teamId, string sessionId, string message,
            Action<TeamSSEEvent> onTurnStart, Action<TeamSSEEvent> onTurnChunk, Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone, Action<string> onError) { }
    }
}
