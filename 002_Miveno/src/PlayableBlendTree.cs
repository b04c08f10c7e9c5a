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
    private Vector2 blendPosition;
    private readonly float[] weights;

    public PlayableBlendTree(BlendTreeObject blendTree, PlayableGraph graph)
    {
        this.blendTree = blendTree;
        Mixer = AnimationMixerPlayable.Create(graph);
        foreach (BlendTreeEntry2D entry in blendTree.BlendTreeEntrys)
        {
            Mixer.AddInput(AnimationClipPlayable.Create(graph, entry.Clip), 0, 0f);
        }
        weights = new float[blendTree.BlendTreeEntrys.Count];
        UpdateBlendTree(0, 0, 0, 0);
    }

    /// <summary>
    /// Moves the blend position toward (x, y), smoothed over deltaTime, and sets the input weights:
    /// an entry at the position takes all the weight, else each gets the inverse of its squared
    /// distance, normalised to a sum of 1.
    /// </summary>
    public void UpdateBlendTree(float x, float y, float deltaTime, float smoothing)
    {
        blendPosition = Vector2.Lerp(blendPosition, new Vector2(x, y), Mathf.Clamp01(deltaTime * smoothing));
        var entries = blendTree.BlendTreeEntrys;
        float sum = 0;
        for (int i = 0; i < entries.Count; i++)
        {
            float sqrDistance = (entries[i].Position - blendPosition).sqrMagnitude;
            if (sqrDistance < 1e-6f)
            {
                System.Array.Clear(weights, 0, weights.Length);
                weights[i] = sum = 1;
                break;
            }
            weights[i] = 1 / sqrDistance;
            sum += weights[i];
        }

        for (int i = 0; i < entries.Count; i++)
        {
            Mixer.SetInputWeight(i, weights[i] / sum);
        }
    }
}
