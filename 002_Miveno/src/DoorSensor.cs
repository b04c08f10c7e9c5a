/*
 * Server-side trigger that opens two doors when the first Player-tagged collider enters and closes
 * them when the last one leaves.
 */
using Mirror;
using UnityEngine;

public class DoorSensor : NetworkBehaviour
{
    [SerializeField]
    private MonoBehaviour leftDoorBehaviour;

    [SerializeField]
    private MonoBehaviour rightDoorBehaviour;

    private IDoor leftDoor;
    private IDoor rightDoor;

    /// <summary>
    /// Only the 0-to-1 and 1-to-0 changes call the doors, so a second player entering changes
    /// nothing.
    /// </summary>
    private int playersInTrigger;

    private void Start()
    {
        // The fields are MonoBehaviours so the inspector can hold them; they are cast to IDoor
        // here.
        this.leftDoor = leftDoorBehaviour as IDoor;
        this.rightDoor = rightDoorBehaviour as IDoor;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isServer)
            return;

        if (!other.CompareTag("Player"))
            return;

        Debug.Log("Door Collide!");

        this.playersInTrigger++;
        if (this.playersInTrigger == 1)
        {
            this.leftDoor.Open();
            this.rightDoor.Open();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!isServer)
            return;

        if (!other.CompareTag("Player"))
            return;

        this.playersInTrigger--;
        if (this.playersInTrigger == 0)
        {
            this.leftDoor.Close();
            this.rightDoor.Close();
        }
    }
}
