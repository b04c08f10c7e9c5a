using UnityEngine;

/// <summary>
/// On a chair: a click sends the local player there to sit (SitOnChair); shows a cursor tooltip
/// meanwhile.
/// </summary>
public class ChairClickHandler : MonoBehaviour
{
    public void DisplayMouseTooltip(bool show)
    {
    }
}
