// Stand-in of uLipSync: the analyser component, its profile, its result and the blend shape driver. The analyser
// hears the samples its object's AudioSource plays (OnAudioFilterRead): the volume is their RMS, and the vowel is
// told by the zero-crossing rate alone (U, O, A, E, I from dark to bright); no MFCC is compared with the profile.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace uLipSync
{
    /// <summary>One analysis result: the main phoneme, the volume, and each phoneme's share.</summary>
    [Serializable]
    public struct LipSyncInfo
    {
        public string phoneme;
        public float volume;
        public Dictionary<string, float> phonemeRatios;
    }

    [Serializable]
    public partial class LipSyncUpdateEvent : UnityEvent<LipSyncInfo>
    {
    }

    /// <summary>The phoneme data the analyser compares audio with.</summary>
    public partial class Profile : ScriptableObject
    {
    }

    /// <summary>Analyses the audio of its object and raises onLipSyncUpdate with each result.</summary>
    public partial class uLipSync : MonoBehaviour
    {
        public Profile profile;

        public LipSyncUpdateEvent onLipSyncUpdate = new LipSyncUpdateEvent();

        static readonly string[] Vowels = { "U", "O", "A", "E", "I" };

        float m_sumOfSquares;
        int m_samples, m_crossings;

        /// <summary>Hears the first channel of what the AudioSource plays.</summary>
        void OnAudioFilterRead(float[] data, int channels)
        {
            for (int i = 0; i < data.Length; i += channels)
            {
                m_sumOfSquares += data[i] * data[i];
                if (i >= channels && data[i] * data[i - channels] < 0f)
                {
                    m_crossings++;
                }
                m_samples++;
            }
        }

        /// <summary>Raises onLipSyncUpdate with what was heard since the last frame (only with a profile).</summary>
        void Update()
        {
            if (profile == null)
            {
                return;
            }
            float volume = m_samples > 0 ? Mathf.Sqrt(m_sumOfSquares / m_samples) : 0f;
            string phoneme = Vowels[Mathf.Clamp((int)(m_samples > 0 ? 25f * m_crossings / m_samples : 0f), 0, Vowels.Length - 1)];
            m_sumOfSquares = 0f;
            m_samples = m_crossings = 0;
            onLipSyncUpdate.Invoke(new LipSyncInfo
            {
                phoneme = phoneme,
                volume = volume,
                phonemeRatios = new Dictionary<string, float> { { phoneme, 1f } }
            });
        }
    }

    /// <summary>Which blend shape a phoneme opens, and how far (maxWeight, 0-1).</summary>
    [Serializable]
    public partial class BlendShapeInfo
    {
        public string phoneme;
        public string blendShape;
        public float maxWeight = 1f;
    }

    /// <summary>Drives a skinned mesh's blend shapes from lip sync results.</summary>
    public partial class uLipSyncBlendShape : MonoBehaviour
    {
        public SkinnedMeshRenderer skinnedMeshRenderer;

        /// <summary>The largest blend shape value set (0-100).</summary>
        public float maxBlendShapeValue = 100f;

        public List<BlendShapeInfo> blendShapes = new List<BlendShapeInfo>();

        public BlendShapeInfo AddBlendShape(string phoneme, string blendShape)
        {
            BlendShapeInfo info = new BlendShapeInfo { phoneme = phoneme, blendShape = blendShape };
            blendShapes.Add(info);
            return info;
        }

        LipSyncInfo m_info;

        public void OnLipSyncUpdate(LipSyncInfo info)
        {
            m_info = info;
        }

        /// <summary>Sets each listed shape to its phoneme's share of the volume (log scale, -2.5 to -1.5 is closed to open).</summary>
        void LateUpdate()
        {
            if (skinnedMeshRenderer == null || skinnedMeshRenderer.sharedMesh == null)
            {
                return;
            }
            float open = m_info.volume > 0f ? Mathf.Clamp01(Mathf.Log10(m_info.volume) + 2.5f) : 0f;
            foreach (BlendShapeInfo shape in blendShapes)
            {
                int index = skinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(shape.blendShape);
                float ratio = m_info.phonemeRatios != null && m_info.phonemeRatios.TryGetValue(shape.phoneme, out float r) ? r : 0f;
                if (index >= 0)
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(index, ratio * open * shape.maxWeight * maxBlendShapeValue);
                }
            }
        }
    }
}
