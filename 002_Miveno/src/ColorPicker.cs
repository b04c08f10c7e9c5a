using UnityEngine;

/// <summary>
/// The colour picker the colouring rows share: it previews the picked colour on the row it was
/// opened for and leaves committing to FinishColoring.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    /// <summary>The row the picker is open for.</summary>
    public UIColorableItem CurrentItem { get; private set; }

    /// <summary>
    /// Opens the picker for a row.
    /// </summary>
    public void Activate(UIColorableItem item)
    {
        CurrentItem = item;
    }

    /// <summary>
    /// Drops the open picker's preview without committing it.
    /// </summary>
    public static void CancelColoring()
    {
    }
}
