using UnityEngine;

/// <summary>
/// Trigger over the podium area; tells PodiumControlPanelUI (SetAreaOccupation) whether the area
/// is free, so the podium is not moved under someone. It counts what enters and leaves it: players
/// and moving objects.
/// </summary>
public class CenterPodiumCollider : MonoBehaviour
{
    private int collidersInArea;

    private void Awake()
    {
        // The panel learns the user's rights when the local player spawns; the area's state
        // follows it then.
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
    }

    private void OnDestroy()
    {
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
    }

    private void OnLocalPlayerSpawned(object player)
    {
        ReportOccupation();
    }

    private void OnTriggerEnter(Collider other)
    {
        collidersInArea++;
        ReportOccupation();
    }

    private void OnTriggerExit(Collider other)
    {
        collidersInArea--;
        ReportOccupation();
    }

    private void ReportOccupation()
    {
        if (PodiumControlPanelUI.Instance != null)
        {
            PodiumControlPanelUI.Instance.SetAreaOccupation(collidersInArea == 0);
        }
    }
}
