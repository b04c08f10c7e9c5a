using UnityEngine;

/// <summary>
/// On the player: the chair the user clicked to sit on. SimplePlayerMovement walks there while
/// chairClicked is set and clears it once seated or cancelled.
/// </summary>
public class SitOnChair : MonoBehaviour
{
    public bool chairClicked;
    /// <summary>The chair; its child "SitPosition" is the seat.</summary>
    public GameObject clickedChair;
    /// <summary>The clicked chair's handler, whose tooltip is hidden on arrival.</summary>
    public ChairClickHandler chairClickHandler;
}
