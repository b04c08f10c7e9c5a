using UnityEngine.Animations;
using UnityEngine.Playables;

/// <summary>
/// Input helpers for animation mixers.
/// </summary>
public static class AnimationMixerPlayableExtensions
{
    /// <summary>
    /// Connects the playable to the first input whose playable is gone (destroyed or never set),
    /// else to a new input, at the given weight; returns the input index.
    /// </summary>
    public static int AddToFreeInput(this AnimationMixerPlayable mixer, AnimationClipPlayable playable, int sourceOutputIndex, float weight)
    {
        for (int i = 0; i < mixer.GetInputCount(); i++)
        {
            if (!mixer.GetInput(i).IsValid())
            {
                mixer.ConnectInput(i, playable, sourceOutputIndex, weight);
                return i;
            }
        }

        return mixer.AddInput(playable, sourceOutputIndex, weight);
    }
}
