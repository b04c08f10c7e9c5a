using UnityEngine;

/// <summary>
/// One clip of a 2D blend tree at its position in the blend space (x sideways, y forward).
/// </summary>
[System.Serializable]
public class BlendTreeEntry2D
{
    public AnimationClip Clip;
    public Vector2 Position;
}
