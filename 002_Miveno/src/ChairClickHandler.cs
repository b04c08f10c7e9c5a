using _Miveno.Scripts.AssetLibrary;
using Mirror;
using UnityEngine;

/// <summary>
/// On a chair: while the mouse is over it a cursor tooltip shows; a click sends the local player
/// there to sit (SitOnChair), and the tooltip stays until the player arrives.
/// </summary>
public class ChairClickHandler : MonoBehaviour
{
    private void OnEnable()
    {
        AssetLibraryRaycaster.OnObjectHit += HandleOnObjectHit;
    }

    private void OnDisable()
    {
        AssetLibraryRaycaster.OnObjectHit -= HandleOnObjectHit;
    }

    private void HandleOnObjectHit(GameObject hitObject)
    {
        // A hit on another object hides the tooltip only where this chair showed it; that object's
        // own handler shows its own.
        if (hitObject != gameObject)
        {
            if (MouseTooltipManager.Instance.IsShownAt(transform))
                DisplayMouseTooltip(false);
            return;
        }

        DisplayMouseTooltip(true);

        if (Input.GetMouseButtonDown(0) && NetworkClient.localPlayer != null)
        {
            SitOnChair sitOnChair = NetworkClient.localPlayer.GetComponent<SitOnChair>();
            sitOnChair.clickedChair = gameObject;
            sitOnChair.chairClickHandler = this;
            sitOnChair.chairClicked = true;
        }
    }

    public void DisplayMouseTooltip(bool show)
    {
        if (show)
            MouseTooltipManager.Instance.Show(transform);
        else
            MouseTooltipManager.Instance.Hide();
    }
}
