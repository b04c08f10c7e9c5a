using System;
using System.Collections;
using Miveno.Chatbots.Team.Core;
using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Team client that replays recorded team streams instead of asking the server (chosen by
    /// TeamConversationController's useReplayClient). A team's recording is the text asset
    /// "TeamReplays/{teamId}": the team's info on the first line, then the stream's lines as the
    /// service sent them, replayed one event every <see cref="eventInterval"/> seconds whatever
    /// the question.
    /// </summary>
    public class ReplayKITeamClient : MonoBehaviour, IKITeamClient
    {
        [SerializeField] private float eventInterval = 0.05f;

        public bool IsConfigured() => true;

        public string GenerateSessionId() => Guid.NewGuid().ToString();

        public void GetTeamInfo(string teamId, Action<TeamInfo> onSuccess, Action<string> onError)
        {
            string[] lines = Recording(teamId);
            TeamInfo info = lines != null ? TeamStreamParser.ParseTeamInfo(lines[0]) : null;
            if (info != null)
                onSuccess?.Invoke(info);
            else
                onError?.Invoke("Keine Aufnahme für das Team " + teamId + ".");
        }

        public void SendTeamQueryStreaming(string teamId, string sessionId, string message,
            Action<TeamSSEEvent> onTurnStart, Action<TeamSSEEvent> onTurnChunk, Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone, Action<string> onError)
        {
            string[] lines = Recording(teamId);
            if (lines == null)
                onError?.Invoke("Keine Aufnahme für das Team " + teamId + ".");
            else
                StartCoroutine(Replay(lines, onTurnStart, onTurnChunk, onTurnEnd, onAllDone, onError));
        }

        private IEnumerator Replay(string[] lines,
            Action<TeamSSEEvent> onTurnStart, Action<TeamSSEEvent> onTurnChunk, Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone, Action<string> onError)
        {
            for (int i = 1; i < lines.Length; i++)
            {
                if (!TeamStreamParser.TryParseEventLine(lines[i], out TeamSSEEvent evt))
                    continue;
                yield return new WaitForSeconds(eventInterval);
                if (KITeamClient.Dispatch(evt, onTurnStart, onTurnChunk, onTurnEnd, onAllDone, onError))
                    yield break;
            }
            onError?.Invoke("Die Aufnahme brach ab.");
        }

        private static string[] Recording(string teamId)
        {
            TextAsset recording = Resources.Load<TextAsset>("TeamReplays/" + teamId);
            return recording != null ? recording.text.Split('\n') : null;
        }
    }
}
