using System.Collections.Generic;
using Miveno.Chatbots.Team;
using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// The asset library's content: the placeable assets (an asset's id is its index) and the
    /// chatbot teams offered for placement.
    /// </summary>
    public class AssetLibraryData : ScriptableObject
    {
        public List<AssetLibraryObject> Assets = new List<AssetLibraryObject>();
        public List<PresetTeam> PresetTeams = new List<PresetTeam>();
    }
}
