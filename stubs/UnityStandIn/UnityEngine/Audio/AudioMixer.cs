// Stand-in of Unity's UnityEngine.Audio mixer assets: exposed parameters kept by name.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }

    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
