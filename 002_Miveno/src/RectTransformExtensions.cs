using UnityEngine;

/// <summary>
/// Inset and reset helpers for stretched RectTransforms.
/// </summary>
public static class RectTransformExtensions
{
    /// <summary>Sets the distance of the top edge below the parent's top edge.</summary>
    public static void SetTop(this RectTransform rt, float top)
    {
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }

    /// <summary>Sets the distance of the bottom edge above the parent's bottom edge.</summary>
    public static void SetBottom(this RectTransform rt, float bottom)
    {
        rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
    }

    /// <summary>Makes the rect fill its anchors exactly.</summary>
    public static void SetOffsetToZero(this RectTransform rt)
    {
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    /// <summary>Resets local position, rotation and scale.</summary>
    public static void ZeroOutTransform(this RectTransform rt)
    {
        rt.localPosition = Vector3.zero;
        rt.localRotation = Quaternion.identity;
        rt.localScale = Vector3.one;
    }
}
