using UnityEngine.Animations;
using UnityEngine.Playables;

/// <summary>
/// Input helpers for animation mixers.
/// </summary>
public static class AnimationMixerPlayableExtensions
{
    /// <summary>
    /// Connects the playable to the mixer at the given weight and returns its input index.
    /// </summary>
    public static int AddToFreeInput(this AnimationMixerPlayable mixer, AnimationClipPlayable playable, int sourceOutputIndex, float weight)
    {
        return mixer.AddInput(playable, sourceOutputIndex, weight);
    }
}
