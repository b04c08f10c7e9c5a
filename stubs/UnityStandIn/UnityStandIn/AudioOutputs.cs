// Stand-in of the machine's audio output devices (the platform media-device list the app's
// AudioOutputDevices reads): a fixed list the host may change, and the device in use.
using System.Collections.Generic;

namespace UnityStandIn
{
    public static class AudioOutputs
    {
        public static bool Supported = true;

        /// <summary>Device id → display name.</summary>
        public static readonly Dictionary<string, string> Devices = new Dictionary<string, string>
        {
            { "speakers", "Lautsprecher" },
            { "headphones", "Kopfhörer" }
        };

        public static string ActiveId = "";
    }
}
