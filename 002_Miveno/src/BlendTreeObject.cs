using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Scriptable object that can be used to store a blend tree configuration.
/// This is a convenient way to save blend tree data in the asset database.
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "LocomotionBlendTree", menuName = "Miveno/Animation/LocomotionBlendTree", order = 1)]
public class BlendTreeObject : ScriptableObject
{
    /// <summary>
    /// The 2D entries PlayableBlendTree builds from.
    /// </summary>
    public List<BlendTreeEntry2D> BlendTreeEntrys = new List<BlendTreeEntry2D>();

    /// <summary>
    /// Initializes a playable blend tree using the blend tree entries from this scriptable object.
    /// </summary>
    /// <param name="playableGraph">The playable graph to use for the blend tree</param>
    /// <returns>The initialized playable blend tree instance</returns>
    public PlayableBlendTree InitializeBlendTree(PlayableGraph playableGraph)
    {
        return new PlayableBlendTree(this, playableGraph);
    }
}
