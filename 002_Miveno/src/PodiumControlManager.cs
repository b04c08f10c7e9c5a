/*
 * Keeps the podium props and the info boards shown or hidden the same on every connected client,
 * driven by two networked flags. A client's toggle request goes as a command to the server, which
 * sets the flags; their change hooks then turn the scene objects on or off and refresh the control
 * panel. OnStartClient applies both flags at once, so a client that joins later matches the
 * current state. A separate path toggles any single object by its name and relays the change to
 * all clients.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class PodiumControlManager : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake to the last instance to wake, giving the control panel and other scripts a
    /// shared access point.
    /// </summary>
    public static PodiumControlManager Instance;

    /// <summary>
    /// Changing this on the server replicates it, and OnPodiumActiveChanged then switches the
    /// podium objects locally.
    /// </summary>
    [SyncVar(hook = nameof(OnPodiumActiveChanged))]
    public bool PodiumActive;

    [SyncVar(hook = nameof(OnBoardsActiveChanged))]
    public bool BoardsActive;

    [Header("Podium GameObjects")]
    [SerializeField] private GameObject[] centerPodiumParent;
    [SerializeField] private GameObject screen;
    [SerializeField] private GameObject stehpult;
    [SerializeField] private GameObject[] infoBoardsLeft;
    [SerializeField] private GameObject[] infoBoardsRight;
    [SerializeField] private GameObject[] infoBoardsScreenside;
    [SerializeField] private GameObject seatingAreaLeft;
    [SerializeField] private GameObject seatingAreaRight;
    [SerializeField] private GameObject stepsLeft;
    [SerializeField] private GameObject stepsRight;
    [SerializeField] private GameObject[] cushionsLeft;
    [SerializeField] private GameObject[] cushionsRight;

    /// <summary>
    /// Each of these two-slot arrays holds a side's seating area and steps, filled in Setup.
    /// </summary>
    private GameObject[] leftStand = new GameObject[2];
    private GameObject[] rightStand = new GameObject[2];

    /// <summary>
    /// Groups each side's stand array with its cushion array, built once in Setup.
    /// </summary>
    private List<GameObject[]> podiumLeftSide = new List<GameObject[]>();
    private List<GameObject[]> podiumRightSide = new List<GameObject[]>();

    private void Awake()
    {
        Instance = this;
        // Runs in Awake so the side groupings exist before any network callback uses them.
        Setup();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Applies both flags together, so the visible objects match the state that existed before
        // this client connected.
        ApplyCurrentState();
    }

    private void Setup()
    {
        leftStand[0] = seatingAreaLeft;
        leftStand[1] = stepsLeft;

        rightStand[0] = seatingAreaRight;
        rightStand[1] = stepsRight;

        podiumLeftSide.Add(leftStand);
        podiumLeftSide.Add(cushionsLeft);

        podiumRightSide.Add(rightStand);
        podiumRightSide.Add(cushionsRight);
    }

    private void OnPodiumAndBoardsActiveChanged(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            ActivateAllPodiumObjects();
        }
        else
        {
            DeactivateAllPodiumObjects();
        }

        UpdateUI();
    }

    private void OnPodiumActiveChanged(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            ActivatePodiumObjects();
        }
        else
        {
            DeactivatePodiumObjects();
        }

        UpdateUI();
    }

    private void OnBoardsActiveChanged(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            ActivateBoardObjects();
        }
        else
        {
            DeactivateBoardObjects();
        }

        UpdateUI();
    }

    /// <summary>
    /// Handles all four flag combinations, turning one group on and the other off explicitly, so
    /// objects left active by the scene setup are corrected too.
    /// </summary>
    private void ApplyCurrentState()
    {
        if (PodiumActive && BoardsActive)
        {
            ActivateAllPodiumObjects();
        }
        else if (PodiumActive)
        {
            ActivatePodiumObjects();
            DeactivateBoardObjects();
        }
        else if (BoardsActive)
        {
            ActivateBoardObjects();
            DeactivatePodiumObjects();
        }
        else
        {
            DeactivateAllPodiumObjects();
        }

        UpdateUI();
    }

    private void UpdateUI()
    {
        // On the server, an RPC refreshes the panel on every client; a client only refreshes its
        // own panel.
        if (isServer)
        {
            RpcUpdateUI();
        }
        else
        {
            if (PodiumControlPanelUI.Instance != null)
            {
                PodiumControlPanelUI.Instance.UpdateUI();
            }
        }
    }

    [ClientRpc]
    private void RpcUpdateUI()
    {
        if (PodiumControlPanelUI.Instance != null)
        {
            PodiumControlPanelUI.Instance.UpdateUI();
        }
    }

    public void TogglePodiumAndInfoBoards()
    {
        // These toggles only send a command, so they do nothing on an instance that is not a
        // client.
        if (!isClient) return;

        // Both are switched off only when both are already on; otherwise both are switched on.
        // Example: podium on and boards off gives true, so both end up on.
        bool newState = !PodiumActive || !BoardsActive;
        CmdTogglePodiumAndBoards(newState);
    }

    public void TogglePodium()
    {
        if (!isClient) return;

        // The new value comes from this client's copy of the flag, which may be one update behind
        // the server.
        bool newState = !PodiumActive;
        CmdTogglePodium(newState);
    }

    public void ToggleInfoBoards()
    {
        if (!isClient) return;

        bool newState = !BoardsActive;
        CmdToggleBoards(newState);
    }

    /// <summary>
    /// Null checks let unassigned Inspector slots be skipped instead of throwing.
    /// </summary>
    private void ActivateGameObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(true);
        }
    }

    private void DeactivateGameObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(false);
        }
    }

    private void ActivateGameObjectArray(GameObject[] gameObjects)
    {
        if (gameObjects != null)
        {
            foreach (GameObject obj in gameObjects)
            {
                ActivateGameObject(obj);
            }
        }
    }

    private void DeactivateGameObjectArray(GameObject[] gameObjects)
    {
        if (gameObjects != null)
        {
            foreach (GameObject obj in gameObjects)
            {
                DeactivateGameObject(obj);
            }
        }
    }

    /// <summary>
    /// requiresAuthority is false, so any client can call this without owning the object.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdTogglePodiumAndBoards(bool activate)
    {
        // The server sets the SyncVars here, as the ClientRpc does not run on a dedicated server.
        PodiumActive = activate;
        BoardsActive = activate;
        // The RPC repeats the assignment only where isServer is true, so other clients get the
        // value through SyncVar replication alone.
        RpcTogglePodiumAndBoards(activate);
    }

    [Command(requiresAuthority = false)]
    private void CmdTogglePodium(bool activate)
    {
        PodiumActive = activate;
        RpcTogglePodium(activate);
    }

    [Command(requiresAuthority = false)]
    private void CmdToggleBoards(bool activate)
    {
        BoardsActive = activate;
        RpcToggleBoards(activate);
    }

    [ClientRpc]
    private void RpcTogglePodiumAndBoards(bool activate)
    {
        if (isServer)
        {
            PodiumActive = activate;
            BoardsActive = activate;
        }
    }

    [ClientRpc]
    private void RpcTogglePodium(bool activate)
    {
        if (isServer)
        {
            PodiumActive = activate;
        }
    }

    [ClientRpc]
    private void RpcToggleBoards(bool activate)
    {
        if (isServer)
        {
            BoardsActive = activate;
        }
    }

    private void ActivateAllPodiumObjects()
    {
        ActivatePodiumObjects();
        ActivateBoardObjects();
    }

    private void DeactivateAllPodiumObjects()
    {
        DeactivatePodiumObjects();
        DeactivateBoardObjects();
    }

    private void ActivatePodiumObjects()
    {
        ActivateGameObjectArray(centerPodiumParent);
        ActivateGameObject(screen);
        ActivateGameObject(stehpult);
        ActivateGameObject(seatingAreaLeft);
        ActivateGameObject(seatingAreaRight);
        ActivateGameObject(stepsLeft);
        ActivateGameObject(stepsRight);
        ActivateGameObjectArray(cushionsLeft);
        ActivateGameObjectArray(cushionsRight);
    }

    private void DeactivatePodiumObjects()
    {
        DeactivateGameObjectArray(centerPodiumParent);
        DeactivateGameObject(screen);
        DeactivateGameObject(stehpult);
        DeactivateGameObject(seatingAreaLeft);
        DeactivateGameObject(seatingAreaRight);
        DeactivateGameObject(stepsLeft);
        DeactivateGameObject(stepsRight);
        DeactivateGameObjectArray(cushionsLeft);
        DeactivateGameObjectArray(cushionsRight);
    }

    private void ActivateBoardObjects()
    {
        ActivateGameObjectArray(infoBoardsLeft);
        ActivateGameObjectArray(infoBoardsRight);
        ActivateGameObjectArray(infoBoardsScreenside);
    }

    private void DeactivateBoardObjects()
    {
        DeactivateGameObjectArray(infoBoardsLeft);
        DeactivateGameObjectArray(infoBoardsRight);
        DeactivateGameObjectArray(infoBoardsScreenside);
    }

    // Method to toggle activation state of any GameObject
    public void ToggleGameObjectForAllClients(GameObject gameObject)
    {
        if (!isClient || gameObject == null)
        {
            return;
        }

        // activeInHierarchy is false when a parent is inactive, so such an object is sent as
        // "activate" even if its own flag is already on.
        bool newState = !gameObject.activeInHierarchy;
        // Only the name crosses the network, so every client must have an object with that exact
        // name.
        CmdToggleSpecificGameObject(gameObject.name, newState);
    }

    // Command to toggle activation state of a specific GameObject
    [Command(requiresAuthority = false)]
    private void CmdToggleSpecificGameObject(string gameObjectName, bool activate)
    {
        // The server does not change anything here, so a dedicated server's own copy of the object
        // keeps its current state.
        RpcToggleSpecificGameObject(gameObjectName, activate);
    }

    [ClientRpc]
    private void RpcToggleSpecificGameObject(string gameObjectName, bool activate)
    {
        // Inactive objects are searched too, so an object deactivated here can be activated again.
        GameObject gameObject = System.Array.Find(FindObjectsOfType<GameObject>(true), g => g.name == gameObjectName);
        // If no object has the name, nothing happens; if several do, Array.Find takes only the
        // first one found.
        if (gameObject != null)
        {
            if (activate)
            {
                ActivateGameObject(gameObject);
            }
            else
            {
                DeactivateGameObject(gameObject);
            }
        }
    }
}
