using System;
using System.Collections.Generic;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>One member (character) on a chatbot team.</summary>
    [Serializable]
    public class TeamMember
    {
        public string character_id;
        public string name;
        public string role;
        /// <summary>
        /// An order value missing from the JSON reads as 0; the resolver follows list order, not
        /// this field.
        /// </summary>
        public int order;
        public string voice_hint;
    }

    /// <summary>A chatbot team's members in roster order, for avatar resolution.</summary>
    [Serializable]
    public class TeamInfo
    {
        public string team_id;
        public string name;
        public string description;
        public string workflow;
        public List<TeamMember> members;
    }

    /// <summary>Team-turn API streaming request body.</summary>
    [Serializable]
    public class TeamQueryRequest
    {
        public string team_id;
        public string message;
        public string session_id;
        public string model_id;
        public string provider;
        /// <summary>
        /// JsonUtility keeps field initialisers, so include_system is sent as true unless it is
        /// changed.
        /// </summary>
        public bool include_system = true;
    }

    /// <summary>Aggregate token usage (turn_end.token_usage).</summary>
    [Serializable]
    public class TeamTokenUsage
    {
        public string provider;
        public long input_tokens;
        public long output_tokens;
        public long total_tokens;
        public string model;
    }

    /// <summary>One team-turn API SSE event (turn_start / chunk / turn_end / all_done / error),
    /// flattened across event types - unused fields stay null/0.</summary>
    [Serializable]
    public class TeamSSEEvent
    {
        /// <summary>
        /// Events without a type are rejected by the parser, so this is the one field that must be
        /// present.
        /// </summary>
        public string type;
        public string character_id;
        public string name;
        public string role;
        public int round;
        public string text;
        public string full_text;
        public string message;
        public TeamTokenUsage token_usage;
    }
}
