using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on each colourable asset-library object and holds its ColorableParts, grouped by part name.
/// </summary>
public class ColorableObject : MonoBehaviour
{
    public List<ColorablePart> colorableParts = new List<ColorablePart>();
    public Dictionary<ObjectMeshPartName, List<ColorablePart>> colorablePartsCollections = new Dictionary<ObjectMeshPartName, List<ColorablePart>>();

    /// <summary>
    /// Gathers the child parts and groups them by their part name.
    /// </summary>
    public void Init()
    {
        Clear();
        foreach (ColorablePart part in GetComponentsInChildren<ColorablePart>(true))
        {
            colorableParts.Add(part);
            if (!colorablePartsCollections.TryGetValue(part.partName, out List<ColorablePart> list))
            {
                list = new List<ColorablePart>();
                colorablePartsCollections.Add(part.partName, list);
            }
            list.Add(part);
        }
    }

    public int GetColorablePartsAmount()
    {
        return colorableParts.Count;
    }

    /// <summary>True if some part name has two or more parts.</summary>
    public bool ContainsPartCollection()
    {
        foreach (List<ColorablePart> list in colorablePartsCollections.Values)
        {
            if (list.Count >= 2) return true;
        }
        return false;
    }

    /// <summary>
    /// Colours every part: reset beats a temporary preview, which beats a lasting colour.
    /// </summary>
    public void ColorItem(Color color, bool reset, bool temporaryColoring)
    {
        foreach (ColorablePart part in colorableParts)
        {
            if (reset)
                part.ResetColor();
            else if (temporaryColoring)
                part.TemporaryColoring(color);
            else
                part.SetColor(color);
        }
    }

    public void Clear()
    {
        colorableParts.Clear();
        colorablePartsCollections.Clear();
    }
}
