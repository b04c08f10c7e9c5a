using System;
using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>A chatbot team the asset library offers for placement.</summary>
    [Serializable]
    public class PresetTeam
    {
        public string teamId;
        public string displayName;
        public Sprite thumbnail;
    }
}
