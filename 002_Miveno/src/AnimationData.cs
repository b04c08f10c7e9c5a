/*
 * Pairs a clip playable with the mixer input slot it occupies; the constructor sets both public
 * fields together.
 */
using UnityEngine.Playables;
using UnityEngine.Animations;

public class AnimationData
{
    public AnimationClipPlayable animationPlayable;
    public int MixerInputIndex;

    public AnimationData(AnimationClipPlayable animationPlayable, int mixerInputIndex)
    {
        this.animationPlayable = animationPlayable;
        MixerInputIndex = mixerInputIndex;
    }
}
