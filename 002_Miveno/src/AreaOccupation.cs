using UnityEngine;

/// <summary>
/// Tracks whether the area around an editable object is occupied.
/// </summary>
public class AreaOccupation : MonoBehaviour
{
}
