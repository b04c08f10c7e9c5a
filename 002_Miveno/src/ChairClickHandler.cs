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
        // A hit on something other than a chair hides the tooltip; another chair handles its own.
        if (!hitObject.CompareTag("Chair"))
        {
            DisplayMouseTooltip(false);
            return;
        }
        if (hitObject != gameObject)
            return;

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
