using System.Collections.Generic;
using _Miveno.Scripts.AssetLibrary;
using Miveno.Chatbots.Team.Core;
using TMPro;
using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Lists the preset teams of the asset library as rows. Selecting a team makes sure a token
    /// exists, fetches the team's roster, maps each member to an AI-character avatar (or the
    /// fallback asset) and hands the result to the asset library manager for placement.
    /// </summary>
    public class TeamTabController : MonoBehaviour
    {
        [SerializeField] private Transform contentArea;
        [SerializeField] private GameObject entryPrefab;
        [Tooltip("AssetLibrary.Assets index used when a roster member has no matching Charaktere avatar.")]
        [SerializeField] private int fallbackAssetIndex = 0;

        [SerializeField] private TMP_Text statusText;

        public void Populate()
        {
            if (contentArea == null || entryPrefab == null)
                return;

            // Clear previous rows before rebuilding the list.
            foreach (Transform child in contentArea)
            {
                if (child != null)
                    Destroy(child.gameObject);
            }

            var lib = AssetLibraryManager.Instance != null ? AssetLibraryManager.Instance.AssetLibrary : null;
            if (lib == null || lib.PresetTeams == null)
                return;

            foreach (var team in lib.PresetTeams)
            {
                if (team == null) continue;
                var go = Instantiate(entryPrefab, contentArea);
                var entry = go.GetComponent<TeamEntryButton>();
                // Each row closure gets its own copy of the loop item.
                var captured = team;
                if (entry != null)
                    entry.Bind(team.thumbnail, team.displayName, () => OnTeamSelected(captured));
            }
        }

        private void OnTeamSelected(PresetTeam team)
        {
            Debug.Log($"[TeamTabController] OnTeamSelected fired: name='{team?.displayName}', teamId='{team?.teamId}', HasToken={PlayerTokenStore.Default.HasToken}, PromptUI={BearerTokenPromptUI.Instance != null}");
            if (team == null || string.IsNullOrEmpty(team.teamId))
                return;

            // Without a token the roster fetch can't succeed: ask for one first and only fetch
            // the roster once a token exists.
            if (!PlayerTokenStore.Default.HasToken)
            {
                if (BearerTokenPromptUI.Instance != null)
                {
                    // The roster is fetched only after the prompt reports a token; cancelling the
                    // prompt fetches nothing.
                    BearerTokenPromptUI.Instance.PromptForTeam(team.teamId, () => BeginFetch(team));
                    return;
                }
                Notify("Kein Token gespeichert und kein Eingabe-Popup verfügbar.");
                return;
            }

            BeginFetch(team);
        }

        /// <summary>
        /// Fetch the team roster; the status label also says when this team is already placed in the scene.
        /// </summary>
        private void BeginFetch(PresetTeam team)
        {
            bool alreadyPlaced = IsTeamAlreadyPlaced(team.teamId);
            string prefix = alreadyPlaced ? "Dieses Team ist bereits platziert. " : "";
            Notify(prefix + "Lade Team …");
            // This always uses the live KITeamClient, never the replay client chosen in the
            // conversation panel.
            KITeamClient.Instance.GetTeamInfo(team.teamId,
                info => OnRosterReady(team.teamId, info),
                err => Notify("Team laden fehlgeschlagen: " + err));
        }

        private void OnRosterReady(string teamId, Miveno.Chatbots.Team.Core.TeamInfo info)
        {
            if (info == null || info.members == null || info.members.Count == 0)
            {
                Notify("Team hat keine Mitglieder.");
                return;
            }

            if (AssetLibraryManager.Instance == null || AssetLibraryManager.Instance.AssetLibrary == null)
            {
                Notify("Asset-Bibliothek nicht bereit.");
                return;
            }

            // Build character_id → Assets index lookup. Members without a matching avatar get the
            // fallback asset.
            Dictionary<string, int> characterToAssetIndex = BuildCharacterLookup();

            // Breadcrumb: the registered bindings and how each roster member maps onto them.
            var assets = AssetLibraryManager.Instance.AssetLibrary.Assets;
            var dump = new System.Text.StringBuilder();
            dump.AppendLine($"[TeamTabController] Registered AI-character avatars in AssetLibrary.Assets (Is Ai Character ✓ AND Character Id set): {characterToAssetIndex.Count}");
            foreach (var kv in characterToAssetIndex)
                dump.AppendLine($"   Character Id='{kv.Key}'  ->  Assets[{kv.Value}] '{(assets[kv.Value] != null ? assets[kv.Value].name : "null")}'");
            dump.AppendLine($"[TeamTabController] Roster '{info.name}' members from backend: {info.members.Count}");
            foreach (var m in info.members)
            {
                bool hit = m != null && !string.IsNullOrEmpty(m.character_id) && characterToAssetIndex.ContainsKey(m.character_id);
                dump.AppendLine("   name='" + (m != null ? m.name : null) + "'  character_id='" + (m != null ? m.character_id : null) + "'  ->  "
                    + (hit ? $"MATCH Assets[{characterToAssetIndex[m.character_id]}]" : $"NO MATCH -> fallback Assets[{fallbackAssetIndex}]"));
            }
            Debug.Log(dump.ToString());

            var resolved = TeamAvatarResolver.Resolve(info.members, characterToAssetIndex, fallbackAssetIndex);

            // Hand the resolved roster to the placer; its status messages go to Notify.
            AssetLibraryManager.Instance.StartTeamPlacement(teamId, resolved, Notify);
        }

        /// <summary>character_id → Assets index, from every registered AI-character avatar.</summary>
        private Dictionary<string, int> BuildCharacterLookup()
        {
            var lookup = new Dictionary<string, int>();
            var assets = AssetLibraryManager.Instance.AssetLibrary.Assets;
            for (int i = 0; i < assets.Count; i++)
            {
                var a = assets[i];
                if (a == null || !a.IsAiCharacter()) continue;
                string cid = a.GetCharacterId();
                // On duplicate character ids the first asset in list order wins.
                if (!string.IsNullOrEmpty(cid) && !lookup.ContainsKey(cid))
                    lookup[cid] = i;
            }
            return lookup;
        }

        /// <summary>True when at least one avatar of this teamId is already in the scene.</summary>
        private bool IsTeamAlreadyPlaced(string teamId)
        {
            // A team counts as placed when any one member is in the scene, even if others are
            // missing.
            foreach (var a in Object.FindObjectsOfType<AssetLibraryObject>())
                if (a.IsTeamMember() && a.GetTeamId() == teamId) return true;
            return false;
        }

        private void Notify(string message)
        {
            if (statusText != null)
                statusText.text = message;
            else
                Debug.Log($"[TeamTabController] {message}");
        }

    }
}
