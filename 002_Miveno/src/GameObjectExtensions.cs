using UnityEngine;

/// <summary>
/// Helpers on GameObjects.
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>Sets the layer of the object and of all its descendants.</summary>
    public static void SetGameLayerRecursive(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetGameLayerRecursive(layer);
        }
    }
}
