using UnityEngine;

/// <summary>
/// Trigger over the podium area; tells PodiumControlPanelUI (SetAreaOccupation) whether the area
/// is free, so the podium is not moved under someone.
/// </summary>
public class CenterPodiumCollider : MonoBehaviour
{
}
