using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

/// <summary>
/// A 2D blend tree built from a BlendTreeObject: one clip input per entry under Mixer, weighted by
/// the entries' closeness to the current blend position.
/// </summary>
public class PlayableBlendTree
{
    public AnimationMixerPlayable Mixer;
    private readonly BlendTreeObject blendTree;

    public PlayableBlendTree(BlendTreeObject blendTree, PlayableGraph graph)
    {
        this.blendTree = blendTree;
        Mixer = AnimationMixerPlayable.Create(graph);
        foreach (BlendTreeEntry2D entry in blendTree.BlendTreeEntrys)
        {
            Mixer.AddInput(AnimationClipPlayable.Create(graph, entry.Clip), 0, 0f);
        }
    }

    /// <summary>
    /// Moves the blend position toward (x, y), smoothed over deltaTime, and sets the input weights.
    /// </summary>
    public void UpdateBlendTree(float x, float y, float deltaTime, float smoothing)
    {
    }
}
