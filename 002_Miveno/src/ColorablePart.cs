/*
 * Keeps one mesh part's material colour in step across a Mirror network, and keeps a local preview
 * apart from a committed colour. A commit goes through SetColor: the server applies the colour and
 * broadcasts it through RpcSetColor, and a client sends it through CmdSetColor, which needs no
 * authority. currentColor holds the last committed colour on each peer. When a client's own player
 * spawns, that client asks the server for the part's state. The server answers only if the part
 * differs from its standard colour. The answer is broadcast, but only the client whose username
 * matches applies it. The global FinishColoring event commits a pending preview.
 */
using Mirror;
using UnityEngine;

public class ColorablePart : NetworkBehaviour
{
    public ObjectMeshPartName partName;

    [HideInInspector] public MeshRenderer meshRenderer;

    /// <summary>
    /// Target of a full reset and the baseline the server compares against before it syncs a late
    /// joiner.
    /// </summary>
    [SerializeField] Color standardColor; // Color the part should be by default (according to the asset library)

    Color temporaryColor; // Color the part should be during temporary coloring
    Color currentColor;   // Color the part should be (used for synced states)

    /// <summary>
    /// True only between TemporaryColoring and the next ApplyColorLocally, which clears it.
    /// </summary>
    bool isTempColored = false;

    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();

        // Set initial standard color
        currentColor = standardColor;
        // Only this peer's renderer is set here; the network sync happens later through
        // RequestCurrentColorFromServer.
        ApplyColorLocally(standardColor);

        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.FinishColoring, OnColoringFinished);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
    }

    void OnDestroy()
    {
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.FinishColoring, OnColoringFinished);
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
    }

    void OnColoringFinished(object obj)
    {
        if (isTempColored)
        {
            // The flag is cleared before committing, and SetColor clears it again through
            // ApplyColorLocally.
            isTempColored = false;
            SetColor(temporaryColor);
        }
    }

    void OnLocalPlayerObjectSpawned(object args)
    {
        Debug.Log($"ColorablePart: OnLocalPlayerObjectSpawned called.\nRequesting current color from server.");
        RequestCurrentColorFromServer(args);
    }

    public void RequestCurrentColorFromServer(object args)
    {
        // A host already holds the server state, so only pure clients ask. The event argument must
        // be the PlayerComponent, or the cast below throws.
        if (!isServer && NetworkClient.isConnected)
        {
            Debug.Log($"Requesting current color for {gameObject.name}");
            string username = ((PlayerComponent)args).username;
            Debug.Log($"Requesting current color for {gameObject.name} as player {username}");
            CmdRequestCurrentColor(username);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdRequestCurrentColor(string requestingPlayerUsername)
    {
        Debug.Log($"Server received color request from player: {requestingPlayerUsername}");

        // Values within 0.01 per channel count as equal. For example, r 0.995 against a standard r
        // of 1.0 is treated as standard, and nothing is sent.
        if (!ColorsAreEqual(currentColor, standardColor, 0.01f))
        {
            Debug.Log($"Sending colored state to player {requestingPlayerUsername}: {currentColor}");
            RpcSendColorToClient(currentColor, requestingPlayerUsername);
        }
        else
        {
            Debug.Log($"Object has standard color, no need to sync");
        }
    }

    [ClientRpc]
    void RpcSendColorToClient(Color color, string targetPlayerUsername)
    {
        // This client's own player, whose name the request carried.
        PlayerComponent localPlayer = NetworkClient.localPlayer != null ? NetworkClient.localPlayer.GetComponent<PlayerComponent>() : null;

        // A ClientRpc reaches every client, so the username carried in the request picks the one
        // peer that applies the colour. The others only log.
        if (localPlayer != null && localPlayer.isLocalPlayer && localPlayer.username == targetPlayerUsername)
        {
            Debug.Log($"Color received for my player ({targetPlayerUsername}) - applying color");
            currentColor = color;
            ApplyColorLocally(color);
        }
        else
        {
            Debug.Log($"Color not for me (my username: {localPlayer?.username}, target: {targetPlayerUsername})");
        }
    }

    /// <summary>
    /// The server commits at once and broadcasts. A client only forwards the colour and sees it
    /// when the server's RpcSetColor comes back.
    /// </summary>
    public void SetColor(Color newColor)
    {
        if (isServer)
        {
            currentColor = newColor;
            ApplyColorLocally(newColor);
            RpcSetColor(newColor);
        }
        else
        {
            CmdSetColor(newColor);
        }
    }

    /// <summary>
    /// requiresAuthority = false lets any connected client recolour this object without owning it.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdSetColor(Color newColor)
    {
        currentColor = newColor;
        ApplyColorLocally(newColor);
        RpcSetColor(newColor);
    }

    [ClientRpc]
    void RpcSetColor(Color newColor)
    {
        currentColor = newColor;
        ApplyColorLocally(newColor);
    }

    private void ApplyColorLocally(Color c)
    {
        // Using .material gives this renderer its own material instance, so other objects that
        // share the asset keep their colour.
        if (meshRenderer != null)
        {
            meshRenderer.material.color = c;
        }

        // Every applied colour ends a preview, which is why TemporaryColoring sets its flag only
        // after calling this.
        isTempColored = false;
    }

    private bool ColorsAreEqual(Color a, Color b, float tolerance = 0.01f)
    {
        return Mathf.Abs(a.r - b.r) < tolerance &&
               Mathf.Abs(a.g - b.g) < tolerance &&
               Mathf.Abs(a.b - b.b) < tolerance &&
               Mathf.Abs(a.a - b.a) < tolerance;
    }

    /// <summary>
    /// With a preview pending, this only restores the committed colour locally. Otherwise it
    /// commits the standard colour for everyone through SetColor.
    /// </summary>
    public void ResetColor()
    {
        if (isTempColored)
        {
            ApplyColorLocally(currentColor);
            isTempColored = false;
        }
        else
        {
            SetColor(standardColor);
        }
    }

    /// <summary>
    /// Drops a pending preview (the picker is closed); a committed colour stays.
    /// </summary>
    public void CancelTemporaryColoring()
    {
        // The guard keeps cancelling from reaching ResetColor's network-wide reset to the standard
        // colour.
        if (isTempColored)
        {
            ResetColor();
        }
    }

    public void TemporaryColoring(Color color)
    {
        // Order matters: ApplyColorLocally clears isTempColored, so the flag must be set after it,
        // or the preview would count as committed.
        ApplyColorLocally(color);
        temporaryColor = color;
        isTempColored = true;
    }

    /// <summary>
    /// This reads the renderer, so during a preview it returns the preview colour rather than
    /// currentColor. It returns white when there is no renderer.
    /// </summary>
    public Color GetCurrentColor()
    {
        if (meshRenderer != null)
        {
            return meshRenderer.material.color;
        }
        return Color.white;
    }

    /// <summary>
    /// This converts the argument it is given, not this part's own field.
    /// </summary>
    public string GetPartNameString(ObjectMeshPartName partName)
    {
        return partName.ToString();
    }

    public ObjectMeshPartName GetPartNameEnum()
    {
        return this.partName;
    }

    public string GetPartName()
    {
        return GetPartNameString(this.partName);
    }

    /// <summary>
    /// Returns every enum name, whatever this part's name is.
    /// </summary>
    public string[] GetAllPartNames()
    {
        return System.Enum.GetNames(typeof(ObjectMeshPartName));
    }
}
