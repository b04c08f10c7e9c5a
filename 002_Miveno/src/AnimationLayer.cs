using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

/// <summary>
/// One layer of the layer mixer: its own clip mixer, with a weight on the parent layer mixer that
/// fades in and out around each clip.
/// </summary>
public class AnimationLayer
{
    public bool CurrentlyPlayingAnimation { get; private set; }

    public float          TargetWeight;
    public float CurrentWeight;

    public AnimationMixerPlayable OutputMixer;

    public Coroutine AnimationCoroutine;

    private PlayableGraph parentGraph;
    private AnimationLayerMixerPlayable parentLayerMixer;
    private int layerInputIndex;
    private int blendTreeInputIndex = -1;

    public AnimationLayer(float Weight, PlayableGraph graph, AnimationLayerMixerPlayable layerMixer)
    {
        OutputMixer   = AnimationMixerPlayable.Create(graph);
        parentLayerMixer = layerMixer;
        // The returned index is where this layer's weight lives on the parent mixer; all later
        // weight changes use it.
        layerInputIndex = parentLayerMixer.AddInput(OutputMixer, 0, Weight);
        TargetWeight  = Weight; 
        CurrentWeight = Weight;
        parentGraph = graph;
    }

    #region Layer control

    /// <summary>
    /// Starts playing the given animationclip on this animation layer. The playback speed can be adjusted.
    /// </summary>
    /// <param name="clip">The animation clip that is played on this layer.</param>
    /// <param name="playbackSpeed">Playback speed: values smaller than 1 reduce the playback speed, values larger than 1 increase it.</param>
    /// <param name="fadeInTime">The time in seconds for how long it takes for the animation to fully start playing.</param>
    /// <param name="onAnimationFinished">Optional delegate that is executed after the animation is finished.</param>
    public IEnumerator PlayAnimation(AnimationClip clip, float playbackSpeed = 1f, float fadeInTime = .25f, System.Action onAnimationFinished = null)
    {
        Debug.Log($"Mixer inputcount: {OutputMixer.GetInputCount()}");
        // Remembers the weights of inputs playing now so they can be faded to zero as the new clip
        // fades in.
        Dictionary<int, float> InputsToFadeOut = new Dictionary<int, float>();
        for (int i = 0; i < OutputMixer.GetInputCount(); i++)
        {
            if (OutputMixer.GetInputWeight(i) > 0 && OutputMixer.GetInput(i).IsValid())
            {
                InputsToFadeOut.Add(i, OutputMixer.GetInputWeight(i));
            }
        }

        CurrentlyPlayingAnimation = true;
        var newPlayable = AnimationClipPlayable.Create(parentGraph, clip);
        // With nothing else audible, the new clip starts at full weight; otherwise it begins at 0
        // and crossfades.
        int newPlayableIndex = OutputMixer.AddToFreeInput(newPlayable, 0, InputsToFadeOut.Count > 0 ? 0 : 1);
        Debug.Log($"Add new playable at: {newPlayableIndex}");
        newPlayable.SetTime(0);
        newPlayable.SetSpeed(playbackSpeed);
        newPlayable.Play();

        // Real-time length at this speed, e.g. a 2 s clip at speed 2 lasts 1 s; a speed of 0
        // divides by zero.
        float animationLength    = clip.length / playbackSpeed;
        float timer              = 0;
        float layerStartWeight = parentLayerMixer.GetInputWeight(layerInputIndex);
        while (timer < animationLength)
        {
            // Fade in until the first frame at or past the fade time, which sets the final weights
            if (timer - Time.deltaTime < fadeInTime)
            {
                var fadeInCurveValue = Mathf.InverseLerp(0, fadeInTime, timer);
                parentLayerMixer.SetInputWeight(layerInputIndex, Mathf.Lerp(layerStartWeight, 1, fadeInCurveValue));
                if (InputsToFadeOut.Count > 0)
                {
                    OutputMixer.SetInputWeight(newPlayableIndex, Mathf.Lerp(0, 1, fadeInCurveValue));
                    foreach (var item in InputsToFadeOut)
                    {
                        OutputMixer.SetInputWeight(item.Key, Mathf.Lerp(item.Value, 0, fadeInCurveValue));
                    }
                }
            }

            // Fade out if remaining play time is shorter than the blend time
            else if (timer > animationLength - fadeInTime)
            {
                var fadeOutStartTime = animationLength - fadeInTime;
                // Inverse range goes from 1 to 0 over the last fadeInTime, e.g. length 2, fade
                // 0.25: timer 1.875 gives 0.5.
                var fadeOutCurveValue = Mathf.InverseLerp(animationLength, fadeOutStartTime, timer);
                // The layer returns to its resting weight.
                parentLayerMixer.SetInputWeight(layerInputIndex, Mathf.Lerp(TargetWeight, 1, fadeOutCurveValue));
            }

            // Time advances by a frame after the yield, so the loop can end up to a frame past the
            // clip length.
            yield return new WaitForEndOfFrame();

            timer         += Time.deltaTime;
        }

        Debug.Log("Finished Animation on  " + layerInputIndex);
        // Every valid input but a blend tree attached with AddBlendTree is destroyed, not only
        // clips added by this call.
        for (int i = 0; i < OutputMixer.GetInputCount(); i++)
        {
            var input    = OutputMixer.GetInput(i);
            if (input.IsValid() && i != blendTreeInputIndex)
            {
                // Destroy inputs that might be leftover from old layer
                input.Destroy();
            }
        }
        if (blendTreeInputIndex >= 0) OutputMixer.SetInputWeight(blendTreeInputIndex, 1);
        parentLayerMixer.SetInputWeight(layerInputIndex, TargetWeight);
        CurrentlyPlayingAnimation = false;
        // Runs only on normal completion; a stopped coroutine never reaches it.
        onAnimationFinished?.Invoke();
    }
    #endregion
    
    #region Blend Tree Control
    /// <summary>
    /// Adds given blend tree to the end of the upper-most mixer with full weight.
    /// </summary>
    /// <param name="blendTree">blend tree to create playables from</param>
    /// <returns>Returns the created playable blend tree </returns>
    public PlayableBlendTree AddBlendTree(BlendTreeObject blendTree)
    {
        var blendPlayable = blendTree.InitializeBlendTree(parentGraph);
        // Added at full weight, so locomotion plays on this layer until a clip crossfade lowers
        // it; kept when a clip ends.
        blendTreeInputIndex = OutputMixer.AddInput(blendPlayable.Mixer, 0, 1f);
        return blendPlayable;
    }
    #endregion
}
