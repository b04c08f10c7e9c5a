// Stand-in of uLipSync: the analyser component, its profile, its result and the blend shape driver. The audio
// analysis and the driving of blend shapes are not rebuilt yet.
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

        public void OnLipSyncUpdate(LipSyncInfo info)
        {
        }
    }
}
