// Stand-in of UniMic (Adrenak.UniMic): the microphone singleton. Recording is not rebuilt: no device list is read
// and no samples are produced yet.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Adrenak.UniMic
{
    /// <summary>The microphone singleton, made on first use (again after it was destroyed).</summary>
    public partial class Mic : MonoBehaviour
    {
        static Mic s_instance;

        public static Mic Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject("UniMic.Mic");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<Mic>();
                }
                return s_instance;
            }
        }

        /// <summary>The recording device names.</summary>
        public List<string> Devices { get; } = new List<string>();

        public int CurrentDeviceIndex { get; private set; } = -1;

        public string CurrentDeviceName => CurrentDeviceIndex >= 0 && CurrentDeviceIndex < Devices.Count ? Devices[CurrentDeviceIndex] : null;

        public bool IsRecording { get; private set; }

        public int Frequency { get; private set; }

        /// <summary>Raised with (segmentIndex, samples) for each recorded segment.</summary>
        public event Action<int, float[]> OnSampleReady;

        public void SetDeviceIndex(int index)
        {
            CurrentDeviceIndex = index;
        }

        public void StartRecording(int frequency, int sampleDurationMs)
        {
            Frequency = frequency;
            IsRecording = true;
        }

        public void StopRecording()
        {
            IsRecording = false;
        }
    }
}
