// Stand-in of Unity's UnityEngine.Audio: an AudioMixer stores exposed float parameters by name; groups point at their mixer.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_floats.TryGetValue(name, out value);

        public bool ClearFloat(string name) => m_floats.Remove(name);
    }

    public partial class AudioMixerGroup : Object
    {
        /// <summary>Settable in the stand-in so the start can wire a group to its mixer.</summary>
        public AudioMixer audioMixer { get; set; }
    }
}
