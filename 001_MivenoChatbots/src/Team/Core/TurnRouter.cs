using System.Collections.Generic;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Pure routing of an incoming agent turn_start to a slot key. Kept separate from
    /// the MonoBehaviour so ownership/active-team discrimination is unit-testable
    /// without a Unity scene.
    /// </summary>
    public static class TurnRouter
    {
        public struct Candidate
        {
            public int Key;
            public string TeamId;
            public string CharacterId;
        }

        /// <summary>
        /// True when a candidate matches both the active team and the addressed
        /// character; the first match's key is returned. A panel left running an old
        /// team never steals a turn from the active team.
        /// </summary>
        public static bool TryFind(IEnumerable<Candidate> candidates, string activeTeamId,
            string targetCharacterId, out int key)
        {
            key = 0;
            // Missing input never matches, so a null or empty id yields false with key 0, not a
            // default slot.
            if (candidates == null || string.IsNullOrEmpty(activeTeamId) || string.IsNullOrEmpty(targetCharacterId))
                return false;
            foreach (var c in candidates)
            {
                // The comparison is ordinal and case-sensitive, unlike the case-insensitive id
                // matching in MarkerRouteResolver.
                if (c.TeamId == activeTeamId && c.CharacterId == targetCharacterId)
                {
                    key = c.Key;
                    return true;
                }
            }
            return false;
        }
    }
}
