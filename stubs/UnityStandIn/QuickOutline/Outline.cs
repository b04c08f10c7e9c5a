// Stand-in of QuickOutline: the global Outline component (its settings only; nothing is drawn).
using UnityEngine;

/// <summary>Outlines the renderers of its object in a colour and width.</summary>
public partial class Outline : MonoBehaviour
{
    public enum Mode
    {
        OutlineAll,
        OutlineVisible
    }

    [SerializeField]
    private Mode outlineMode;

    [SerializeField]
    private Color outlineColor = Color.white;

    [SerializeField]
    private float outlineWidth = 2f;

    public Mode OutlineMode
    {
        get { return outlineMode; }
        set { outlineMode = value; }
    }

    public Color OutlineColor
    {
        get { return outlineColor; }
        set { outlineColor = value; }
    }

    public float OutlineWidth
    {
        get { return outlineWidth; }
        set { outlineWidth = value; }
    }
}
