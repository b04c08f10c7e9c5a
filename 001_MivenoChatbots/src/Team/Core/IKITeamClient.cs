using System;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Chatbot team client contract. One chatbot team = one team.
    /// All REST callbacks run on Unity's main thread.
    /// </summary>
    public interface IKITeamClient
    {
        bool IsConfigured();

        /// <summary>New session id: one id per conversation.</summary>
        string GenerateSessionId();

        /// <summary>GET the Team member object. Failure (including "unknown team")
        /// is non-fatal to callers; they fall back to the avatar's own assetIndex.</summary>
        void GetTeamInfo(string teamId, Action<TeamInfo> onSuccess, Action<string> onError);

        /// <summary>POST the Team API and surface the API SSE stream.</summary>
        void SendTeamQueryStreaming(string teamId, string sessionId, string message,
            Action<TeamSSEEvent> onTurnStart,
            Action<TeamSSEEvent> onTurnChunk,
            Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone,
            Action<string> onError);
    }
}
