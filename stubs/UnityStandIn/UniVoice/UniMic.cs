// Stand-in of UniMic (Adrenak.UniMic): the microphone singleton. It records the chosen device through the Microphone
// stand-in into a looping clip and hands the recording on in segments of the asked length as they fill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Adrenak.UniMic
{
    /// <summary>The microphone singleton, made on first use (again after it was destroyed).</summary>
    public partial class Mic : MonoBehaviour
    {
        static Mic s_instance;

        AudioClip m_clip;
        int m_read;
        int m_segmentLength;
        int m_segmentIndex;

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

        /// <summary>The recording device names (the machine's microphones now).</summary>
        public List<string> Devices => new List<string>(Microphone.devices);

        public int CurrentDeviceIndex { get; private set; } = -1;

        /// <summary>The chosen device, or null for the default one.</summary>
        public string CurrentDeviceName
        {
            get
            {
                List<string> devices = Devices;
                return CurrentDeviceIndex >= 0 && CurrentDeviceIndex < devices.Count ? devices[CurrentDeviceIndex] : null;
            }
        }

        public bool IsRecording { get; private set; }

        public int Frequency { get; private set; }

        /// <summary>Raised with (segmentIndex, samples) for each recorded segment.</summary>
        public event Action<int, float[]> OnSampleReady;

        /// <summary>Chooses the device; a running recording goes on from it.</summary>
        public void SetDeviceIndex(int index)
        {
            bool recording = IsRecording;
            StopRecording();
            CurrentDeviceIndex = index;
            if (recording)
            {
                StartRecording(Frequency, m_segmentLength * 1000 / Frequency);
            }
        }

        public void StartRecording(int frequency, int sampleDurationMs)
        {
            StopRecording();
            Frequency = frequency;
            m_segmentLength = Math.Max(1, frequency * sampleDurationMs / 1000);
            m_read = 0;
            m_clip = Microphone.Start(CurrentDeviceName, true, 1, frequency);
            IsRecording = m_clip != null;
        }

        public void StopRecording()
        {
            if (IsRecording)
            {
                Microphone.End(CurrentDeviceName);
            }
            IsRecording = false;
        }

        /// <summary>Hands on every whole segment the microphone has written since the last one.</summary>
        void Update()
        {
            if (!IsRecording)
            {
                return;
            }
            int length = m_clip.samples;
            int available = (Microphone.GetPosition(CurrentDeviceName) - m_read + length) % length;
            while (available >= m_segmentLength)
            {
                float[] segment = new float[m_segmentLength];
                m_clip.GetData(segment, m_read);
                m_read = (m_read + m_segmentLength) % length;
                available -= m_segmentLength;
                OnSampleReady?.Invoke(m_segmentIndex++, segment);
            }
        }

        void OnDestroy()
        {
            StopRecording();
        }
    }
}
