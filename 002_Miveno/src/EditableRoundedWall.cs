using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditableRoundedWall : NetworkBehaviour
{
    /// <summary>
    /// This is not synced and is not read in this class.
    /// </summary>
    [SerializeField] private bool standardLeftSideStand;
    [SyncVar] [SerializeField] private bool currentlyLeftSideStand;
    [SyncVar] [SerializeField] private bool standActive;
    [SyncVar] [SerializeField] private bool screenActive;
    [SyncVar] [SerializeField] private bool cushionsActive;
    [SyncVar] [SerializeField] private bool shortWallActive;
    public AreaOccupation areaOccupation;

    [Header("Object Components")] 
    [SerializeField] private GameObject leftSideStand;
    [SerializeField] private GameObject rightSideStand;
    [SerializeField] private GameObject screen;
    [SerializeField] private GameObject cushionsLeftSide;
    [SerializeField] private GameObject cushionsRightSide;
    
    [Header("Wall types and Meshes")]
    [SerializeField] private GameObject shortWall;
    [SerializeField] private MeshCollider shortWallCollider;
    [SerializeField] private GameObject tallWall;
    [SerializeField] private MeshCollider tallWallCollider;


    /// <summary>
    /// This resends the current SyncVar values to the button panel on every client.
    /// </summary>
    public void SendButtonUpdate()
    {
        // Tell the clients there was a change
        RpcUpdateButtonStates(standActive, screenActive, currentlyLeftSideStand, cushionsActive);
    }
    
    public void ToggleLeftRightStand()
    {
        // On a host the server part runs directly. Remote clients go through a Command instead.
        if (isServer)
        {
            // We're the server within the host
            ToggleLeftRightStandServer();
        }
        else
        {
            CmdToggleLeftRightStand();
        }
    }
    public void ToggleStand()
    {
        if (isServer)
        {
            // We're the server within the host
            ToggleStandServer();
        }
        else
        {
            CmdToggleStand();
        }
    }
    public void ToggleScreen()
    {
        if (isServer)
        {
            // We're the server within the host
            ToggleScreenServer();
        }
        else
        {
            // We're a client
            CmdToggleScreen();
        }
    }
    public void ToggleCushions()
    {
        if (isServer)
        {
            // We're the server within the host
            ToggleCushionsServer();
        }
        else
        {
            // We're a client
            CmdToggleCushions();
        }
    }
    
    /// <summary>
    /// Any client may send this without owning the object, so every participant can edit the wall.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdToggleLeftRightStand()
    {
        ToggleLeftRightStandServer();
    }
    [Command(requiresAuthority = false)]
    void CmdToggleStand()
    {
        ToggleStandServer();
    }
    [Command(requiresAuthority = false)]
    void CmdToggleScreen()
    {
        ToggleScreenServer();
    }
    [Command(requiresAuthority = false)]
    void CmdToggleCushions()
    {
        ToggleCushionsServer();
    }
    
    [Server]
    private void ToggleLeftRightStandServer()
    {
        // While the screen is on the side cannot change, and when no stand is shown neither branch
        // runs, so currentlyLeftSideStand keeps its value.
        if (!screenActive)
        {
            // The flag and the shown stand switch together, so at most one side stand is active at
            // a time.
            if (currentlyLeftSideStand && standActive)
            {
                currentlyLeftSideStand = false;
                RpcDeactivateLeftSideStand();
                RpcActivateRightSideStand();
                RpcDeactivateCushionsLeft();
                
                // The cushions on the new side follow cushionsActive; the old side's are hidden.
                if (cushionsActive)
                {
                    RpcActivateCushionsRight();
                }
                else
                {
                    RpcDeactivateCushionsRight();
                }
            }
            else if (!currentlyLeftSideStand && standActive)
            {
                currentlyLeftSideStand = true;
                RpcDeactivateRightSideStand();
                RpcActivateLeftSideStand();
                RpcDeactivateCushionsRight();
                
                if (cushionsActive)
                {
                    RpcActivateCushionsLeft();
                }
                else
                {
                    RpcDeactivateCushionsLeft();
                }
            }
        }
        
        // The buttons are refreshed even when nothing changed, so a rejected toggle still shows
        // the real state again.
        SendButtonUpdate();
    }
    
    
    [Server]
    private void ToggleStandServer()
    {
        // Toggles the Bar. This command is sent to the server and handled on the server instance
        if (standActive)
        {
            // Disable the bar for all clients
            RpcDeactivateLeftSideStand();
            // Both sides are hidden, so the result does not depend on which side was shown.
            RpcDeactivateRightSideStand();
            // The cushions go with the stand.
            RpcDeactivateCushionsLeft();
            RpcDeactivateCushionsRight();
            cushionsActive = false;
        
            // Update the SyncVar for the state of the bar on the server
            standActive = false;
        }
        else
        {
            // Make sure the Screen is deactivated first
            if (screenActive) ToggleScreenServer();

            // Activate the Short Wall
            if (!shortWallActive)
            {
                RpcDeactivateTallWall();
                RpcDeactivateTallWallCollider();
                RpcActivateShortWall();
                RpcActivateShortWallCollider();
                shortWallActive = true;
            }
            
            // Enable the Bar for all clients
            standActive = true;
            // Flipping the side first lets ToggleLeftRightStandServer flip it back, so the stand
            // reappears on the side it had before it was hidden. Example: left was last used, this
            // sets right, the call restores left and shows the left stand.
            currentlyLeftSideStand = !currentlyLeftSideStand;
            // This runs after standActive is set, because ToggleLeftRightStandServer does nothing
            // to the stand unless standActive is true.
            ToggleLeftRightStandServer();
        
        }
        
        // Refresh the button states on all clients
        SendButtonUpdate();
    }
    
    [Server]
    private void ToggleScreenServer()
    {
        // This command is sent to the server and handled on the server instance
        if (screenActive)
        {
            screenActive = false;
            RpcDeactivateScreen();
        }
        else
        {
            // screenActive is set before the stand is turned off, so ToggleStandServer does not
            // loop back into this method.
            screenActive = true;
            // Make sure the Stand is deactivated first
            if (standActive) ToggleStandServer();

            // Activate the Tall wall if needed
            if (shortWallActive)
            {
                RpcDeactivateShortWall();
                RpcDeactivateShortWallCollider();
                RpcActivateTallWall();
                RpcActivateTallWallCollider();
                shortWallActive = false;
            }
            
            // Activate the Screen on all clients
            RpcActivateScreen();
        }
        
        // Refresh the button states on all clients
        SendButtonUpdate();
    }
    
    [Server]
    private void ToggleCushionsServer()
    {
        // Cushions can only change while a stand is shown. They go on the side
        // currentlyLeftSideStand points to.
        if (!screenActive && standActive)
        {
            if (cushionsActive)
            {
                cushionsActive = false;
                if (currentlyLeftSideStand)
                {
                    RpcDeactivateCushionsLeft();
                }
                else
                {
                    RpcDeactivateCushionsRight();
                }
            }
            else
            {
                cushionsActive = true;
                if (currentlyLeftSideStand)
                {
                    RpcActivateCushionsLeft();
                }
                else
                {
                    RpcActivateCushionsRight();
                }
            }
        }
        
        SendButtonUpdate();
    }
    
    [ClientRpc]
    void RpcActivateLeftSideStand()
    {
        leftSideStand.SetActive(true);
    }
    [ClientRpc]
    void RpcActivateRightSideStand()
    {
        rightSideStand.SetActive(true);
    }
    [ClientRpc]
    void RpcDeactivateLeftSideStand()
    {
        leftSideStand.SetActive(false);
    }
    [ClientRpc]
    void RpcDeactivateRightSideStand()
    {
        rightSideStand.SetActive(false);
    }
    
    [ClientRpc]
    void RpcActivateScreen()
    {
        screen.SetActive(true);
    }
    [ClientRpc]
    void RpcDeactivateScreen()
    {
        screen.SetActive(false);
    }
    
    [ClientRpc]
    void RpcActivateCushionsLeft()
    {
        cushionsLeftSide.SetActive(true);
    }
    [ClientRpc]
    void RpcDeactivateCushionsLeft()
    {
        cushionsLeftSide.SetActive(false);
    }
    [ClientRpc]
    void RpcActivateCushionsRight()
    {
        cushionsRightSide.SetActive(true);
    }
    [ClientRpc]
    void RpcDeactivateCushionsRight()
    {
        cushionsRightSide.SetActive(false);
    }
    
    [ClientRpc]
    void RpcActivateShortWall()
    {
        shortWall.SetActive(true);
    }
    [ClientRpc]
    void RpcDeactivateShortWall()
    {
        shortWall.SetActive(false);
    }
    
    [ClientRpc]
    void RpcActivateTallWall()
    {
        tallWall.SetActive(true);
    }
    [ClientRpc]
    void RpcDeactivateTallWall()
    {
        tallWall.SetActive(false);
    }
    
    [ClientRpc]
    void RpcActivateShortWallCollider()
    {
        shortWallCollider.enabled = true;
    }
    [ClientRpc]
    void RpcDeactivateShortWallCollider()
    {
        shortWallCollider.enabled = false;
    }
    
    [ClientRpc]
    void RpcActivateTallWallCollider()
    {
        tallWallCollider.enabled = true;
    }
    [ClientRpc]
    void RpcDeactivateTallWallCollider()
    {
        tallWallCollider.enabled = false;
    }

    
    /// <summary>
    /// The server's values come with the call, as the SyncVars may reach a client after this RPC.
    /// </summary>
    [ClientRpc]
    private void RpcUpdateButtonStates(bool standActive, bool screenActive, bool currentlyLeftSideStand, bool cushionsActive)
    {
        // Update the button states on clients
        EO_RoundedWallUIManager.Instance.UpdateButtonStates(standActive, screenActive, currentlyLeftSideStand, cushionsActive);
    }
    
    /// <summary>
    /// Clients that join late miss the earlier RPCs, so their view is built from the SyncVars
    /// instead.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        SyncInitialState();
    }

    /// <summary>
    /// The short wall and its collider show while shortWallActive, the tall wall and its collider
    /// otherwise.
    /// </summary>
    private void SyncInitialState()
    {
        shortWall.SetActive(shortWallActive);
        shortWallCollider.enabled = shortWallActive;
        tallWall.SetActive(!shortWallActive);
        tallWallCollider.enabled = !shortWallActive;
        leftSideStand.SetActive(standActive && currentlyLeftSideStand);
        rightSideStand.SetActive(standActive && !currentlyLeftSideStand);
        screen.SetActive(screenActive);
        // Cushions show only on the current side.
        cushionsLeftSide.SetActive(cushionsActive && currentlyLeftSideStand);
        cushionsRightSide.SetActive(cushionsActive && !currentlyLeftSideStand);
    }
    
    public bool IsCurrentlyLeftSideStand() { return currentlyLeftSideStand; }
    public bool GetStandActive() { return standActive; }
    public bool GetScreenActive() { return screenActive; }
    public bool GetCushionsActive() { return cushionsActive; }
}
