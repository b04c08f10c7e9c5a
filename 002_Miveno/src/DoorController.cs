/*
 * Moves a networked door between its closed pose and an open pose given as a position offset plus
 * an extra rotation. The server sets the target position and rotation in Open and Close and sends
 * them to clients through both the SyncVars and a ClientRpc. Every instance then eases toward
 * those targets each frame in Update, so the movement itself is computed locally.
 */
using Mirror;
using UnityEngine;

public class DoorController : NetworkBehaviour, IDoor
{
    [SerializeField]
    private float movementSpeed = 2f;

    [SerializeField]
    private float rotationSpeed = 90f;

    [SerializeField]
    private Vector3 openPositionOffset;

    [SerializeField]
    private Vector3 openRotationEulerAngles;

    private Vector3 closedPosition;

    private Quaternion closedRotation;

    [SyncVar]
    private Vector3 targetPosition;

    [SyncVar]
    private Quaternion targetRotation;

    private void Start()
    {
        closedPosition = transform.position;
        closedRotation = transform.rotation;
        // A client keeps the targets the server synced, so one joining while the door is open sees it open.
        if (isServer || !isClient)
        {
            this.targetPosition = this.closedPosition;
            this.targetRotation = this.closedRotation;
        }
    }

    private void Update()
    {
        // Speeds are per second; with movementSpeed 2 at 60 frames per second the door moves about
        // 0.033 units a frame and stops exactly on the target.
        this.transform.position = Vector3.MoveTowards(this.transform.position, targetPosition, movementSpeed * Time.deltaTime);
        this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
    }

    public void Open()
    {
        if (!isServer)
            return;

        this.targetPosition = closedPosition + openPositionOffset;
        // Multiplying on the right applies the open rotation in the door's closed local frame.
        this.targetRotation = closedRotation * Quaternion.Euler(openRotationEulerAngles);

        RpcSetTargetState(this.targetPosition, this.targetRotation);
    }

    public void Close()
    {
        if (!isServer)
            return;
        
        this.targetPosition = closedPosition;
        this.targetRotation = closedRotation;

        RpcSetTargetState(this.targetPosition, this.targetRotation);
    }

    [ClientRpc]
    private void RpcSetTargetState(Vector3 position, Quaternion rotation)
    {
        this.targetPosition = position;
        this.targetRotation = rotation;
    }
}
