/// <summary>
/// Layers of the player's animation graph: FullBody carries locomotion, UpperBody plays over it
/// through its avatar mask.
/// </summary>
public enum EAnimationLayers
{
    FullBody,
    UpperBody
}
