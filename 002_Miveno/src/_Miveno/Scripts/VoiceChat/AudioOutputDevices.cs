using System.Collections.Generic;
using UnityStandIn;

namespace _Miveno.Scripts.VoiceChat
{
    /// <summary>
    /// The machine's audio output devices and the choice of the one the app plays on. The list
    /// comes from the platform's media devices (here the engine stand-in's AudioOutputs).
    /// </summary>
    public static class AudioOutputDevices
    {
        public class OutputDevice
        {
            public string Id;
            public string Name;
        }

        public static bool IsSupported => AudioOutputs.Supported;

        public static List<OutputDevice> GetOutputDevices()
        {
            var devices = new List<OutputDevice>();
            foreach (var device in AudioOutputs.Devices)
                devices.Add(new OutputDevice { Id = device.Key, Name = device.Value });
            return devices;
        }

        /// <summary>
        /// Routes the app's audio to the device; false when it is unknown or switching is not
        /// supported.
        /// </summary>
        public static bool SetOutputAndActivate(string id)
        {
            if (!IsSupported || !AudioOutputs.Devices.ContainsKey(id))
                return false;
            AudioOutputs.ActiveId = id;
            return true;
        }
    }
}
