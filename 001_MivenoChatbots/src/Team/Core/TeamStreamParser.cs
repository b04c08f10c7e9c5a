using UnityEngine;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// team-turn API SSE parsing and simple Team JSON parsing. Pure .NET + UnityEngine
    /// JsonUtility; no Unity lifecycle - unit-testable in the EditMode assembly.
    /// </summary>
    public static class TeamStreamParser
    {
        /// <summary>
        /// Parses one team-turn API line: `data: {json}` is an event; `data: [DONE]`,
        /// comments (`: ping ...`), `event:` lines and non-data lines are not.
        /// Leading/trailing whitespace (the `\r` of a CRLF line) is tolerated.
        /// </summary>
        public static bool TryParseEventLine(string line, out TeamSSEEvent evt)
        {
            evt = null;
            if (string.IsNullOrWhiteSpace(line)) return false;
            // The prefix check is case-sensitive and requires the space, so "data:{json}" without
            // it is ignored.
            if (!line.StartsWith("data: ")) return false;
            string payload = line.Substring("data: ".Length).Trim();
            // [DONE] is a sentinel that ends the stream, not an event, so it never reaches the
            // callbacks.
            if (payload.Length == 0 || payload == "[DONE]") return false;
            try
            {
                // JsonUtility leaves unknown fields out and fills missing ones with defaults, so
                // one class covers every event type.
                var parsed = JsonUtility.FromJson<TeamSSEEvent>(payload);
                if (parsed == null || string.IsNullOrEmpty(parsed.type)) return false;
                evt = parsed;
                return true;
            }
            catch
            {
                // A malformed event line is skipped, never fatal to the turn.
                evt = null;
                return false;
            }
        }

        /// <summary>
        /// Parses one Team object. Returns null on malformed JSON
        /// or a missing team_id.
        /// </summary>
        public static TeamInfo ParseTeamInfo(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                var info = JsonUtility.FromJson<TeamInfo>(json);
                // A null parse result and a missing team_id are both reported as null.
                return string.IsNullOrEmpty(info?.team_id) ? null : info;
            }
            catch
            {
                return null;
            }
        }
    }
}
