/*
 * Talks to the chatbot team HTTP API from Unity coroutines. GetTeamInfo and SendTeamQueryStreaming
 * each start a coroutine: the first fetches and parses team info in one GET, the second POSTs a
 * query and reads the answer as server-sent event lines while it streams. Each parsed event goes
 * through the static Dispatch, which calls the matching callback and reports whether the stream
 * has ended. Both requests build URLs from the serialized config and send the current player token
 * as a bearer header.
 */
using System;
using System.Collections;
using System.Text;
using _Miveno.Scripts.Chatbots.Tts;
using KIAssistent;
using Miveno.Chatbots.Team.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Client of the chatbot team API (team info, streamed team turns), sending the player's token:
    /// GET {apiBaseUrl}/v1/teams/{id} answers the team, POST {apiBaseUrl}/v1/teams/{id}/chat/stream
    /// with a <see cref="TeamQueryRequest"/> answers server-sent events. Callbacks run on the main
    /// thread; an HTTP error reaches onError as "HTTP status: body".
    /// </summary>
    public class KITeamClient : MonoBehaviour, IKITeamClient
    {
        public static KITeamClient Instance;

        /// <summary>
        /// Needed before any request; IsConfigured reports whether it and its apiBaseUrl are set.
        /// </summary>
        [SerializeField] private KIAssistentConfig config;

        private void Awake() { Instance = this; }

        /// <summary>
        /// Requests read config.apiBaseUrl directly, so callers check this first.
        /// </summary>
        public bool IsConfigured() => config != null && !string.IsNullOrEmpty(config.apiBaseUrl);

        public string GenerateSessionId() => Guid.NewGuid().ToString();

        public void GetTeamInfo(string teamId, Action<TeamInfo> onSuccess, Action<string> onError)
        {
            StartCoroutine(FetchTeam(teamId, onSuccess, onError));
        }

        public void SendTeamQueryStreaming(string teamId, string sessionId, string message,
            Action<TeamSSEEvent> onTurnStart, Action<TeamSSEEvent> onTurnChunk, Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone, Action<string> onError)
        {
            StartCoroutine(Query(teamId, sessionId, message, onTurnStart, onTurnChunk, onTurnEnd, onAllDone, onError));
        }

        private IEnumerator FetchTeam(string teamId, Action<TeamInfo> onSuccess, Action<string> onError)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(TeamUrl(teamId)))
            {
                request.SetRequestHeader("Authorization", "Bearer " + PlayerTokenStore.Default.CurrentToken);
                yield return request.SendWebRequest();

                // info is null both on a failed request and on a body the parser rejects; the
                // error text below tells those two apart.
                TeamInfo info = request.result == UnityWebRequest.Result.Success ? TeamStreamParser.ParseTeamInfo(request.downloadHandler.text) : null;
                if (info != null)
                    onSuccess?.Invoke(info);
                else
                    onError?.Invoke(request.result == UnityWebRequest.Result.Success ? "Ungültige Team-Antwort." : TtsService.Describe(request));
            }
        }

        private IEnumerator Query(string teamId, string sessionId, string message,
            Action<TeamSSEEvent> onTurnStart, Action<TeamSSEEvent> onTurnChunk, Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone, Action<string> onError)
        {
            // Set by the line callback while the request runs, and read after it completes to spot
            // a stream that closed without all_done or error.
            bool ended = false;
            // EventLines serves as the request's download handler, so each line is parsed and
            // dispatched while the response is still arriving rather than after it completes.
            var events = new EventLines(line =>
            {
                if (TeamStreamParser.TryParseEventLine(line, out TeamSSEEvent evt))
                    ended |= Dispatch(evt, onTurnStart, onTurnChunk, onTurnEnd, onAllDone, onError);
            });
            var query = new TeamQueryRequest { team_id = teamId, message = message, session_id = sessionId };
            byte[] body = Encoding.UTF8.GetBytes(JsonUtility.ToJson(query));
            using (var request = new UnityWebRequest(TeamUrl(teamId) + "/chat/stream", UnityWebRequest.kHttpVerbPOST, events, new UploadHandlerRaw(body)))
            {
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("Accept", "text/event-stream");
                request.SetRequestHeader("Authorization", "Bearer " + PlayerTokenStore.Default.CurrentToken);
                yield return request.SendWebRequest();

                // A transport or HTTP failure is reported first; a successful request whose stream
                // never sent all_done or error is still reported as an error, once.
                if (request.result != UnityWebRequest.Result.Success)
                    onError?.Invoke(TtsService.Describe(request));
                else if (!ended)
                    onError?.Invoke("Die Antwort brach ab.");
            }
        }

        /// <summary>
        /// Hands one stream event to the callback of its type; true once the stream is over
        /// (all_done or error). Shared with <see cref="ReplayKITeamClient"/>.
        /// </summary>
        public static bool Dispatch(TeamSSEEvent evt,
            Action<TeamSSEEvent> onTurnStart, Action<TeamSSEEvent> onTurnChunk, Action<TeamSSEEvent> onTurnEnd,
            Action<TeamTokenUsage> onAllDone, Action<string> onError)
        {
            switch (evt.type)
            {
                case "turn_start": onTurnStart?.Invoke(evt); return false;
                case "chunk": onTurnChunk?.Invoke(evt); return false;
                case "turn_end": onTurnEnd?.Invoke(evt); return false;
                case "all_done": onAllDone?.Invoke(evt.token_usage); return true;
                case "error": onError?.Invoke(evt.message); return true;
                // Unknown event types are ignored and do not end the stream.
                default: return false;
            }
        }

        /// <summary>
        /// The team id is percent-escaped as one path segment, so "a/b" becomes "a%2Fb" and cannot
        /// add path levels.
        /// </summary>
        private string TeamUrl(string teamId) => config.apiBaseUrl + "/v1/teams/" + Uri.EscapeDataString(teamId);
    }
}
