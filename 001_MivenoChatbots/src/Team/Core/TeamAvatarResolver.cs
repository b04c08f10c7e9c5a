using System.Collections.Generic;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// One resolved team member: which scene avatar plays them.
    /// AssetIndex is an index into the scene's avatar list (character_id -> asset index),
    /// or the leader's assetIndex as a last resort when the character is not in this scene.
    /// </summary>
    public struct ResolvedTeamMember
    {
        public int AssetIndex;
        public string CharacterId;
    }

    /// <summary>
    /// Maps team members to local scene avatars in the provided roster order;
    /// members not present in this scene get the fallback asset index. Pure .NET.
    /// </summary>
    public static class TeamAvatarResolver
    {
        public static List<ResolvedTeamMember> Resolve(
            IList<TeamMember> roster,
            IReadOnlyDictionary<string, int> characterIdToAssetIndex,
            int fallbackAssetIndex)
        {
            var result = new List<ResolvedTeamMember>();
            if (roster == null) return result;
            foreach (var member in roster)
            {
                // Null entries are skipped, so the result can be shorter than the roster and its
                // indices are not roster indices.
                if (member == null) continue;
                // Members that are missing from the map, or that have an empty id, share the
                // fallback index, so several can end up on one avatar.
                int assetIndex = fallbackAssetIndex;
                if (characterIdToAssetIndex != null
                    && !string.IsNullOrEmpty(member.character_id)
                    && characterIdToAssetIndex.TryGetValue(member.character_id, out int index))
                {
                    assetIndex = index;
                }
                // The raw character_id is kept even when it is null or empty.
                result.Add(new ResolvedTeamMember { AssetIndex = assetIndex, CharacterId = member.character_id });
            }
            return result;
        }
    }
}
