using System.Collections.Generic;
using Miveno.Chatbots.Team;
using Miveno.Chatbots.Team.Core;
using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// The placeable assets (an asset's id is its index in Assets) and the preset chatbot teams.
    /// </summary>
    [CreateAssetMenu(fileName = "AssetLibrary", menuName = "Miveno/AssetLibrary")]
    public class AssetLibraryData : ScriptableObject
    {
        public List<AssetLibraryObject> Assets = new List<AssetLibraryObject>();
        public List<PresetTeam> PresetTeams = new List<PresetTeam>();
    }
}
