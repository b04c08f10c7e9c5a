/*
 * Networked player object under Mirror. It carries the avatar URL, username and role as SyncVars,
 * attaches the avatar model and the voice output, and relays web-page load requests. The local
 * player sends its username and role through Commands; the server writes them, and the hooks
 * update every copy of the player. Page loads take two routes. One is CmdRequestLoadUrlForAll,
 * which goes through RpcLoadUrlForAll to whichever LoadURLforAll the scene holds. The other is
 * CmdRelayLoadUrlToRoom, which goes through RpcRequestLoadUrlForRoom to LocalLoadUrl on each
 * client's own player, where a canvas index picks the target.
 */
using System;
using Miveno;
using Mirror;
using TMPro;
using UnityEngine;

public class PlayerComponent : NetworkBehaviour
{
    /// <summary>
    /// The hook runs on clients when the value changes; only non-local copies act on it.
    /// </summary>
    [SyncVar(hook = nameof(OnAvatarUrlChanged))]
    public string avatarUrl;
    [SyncVar(hook = nameof(OnUsernameChanged))]
    public string username;
    /// <summary>
    /// The role has no hook: it is stored and synced only.
    /// </summary>
    [SyncVar] public string role;

    [SerializeField] public TMP_Text usernameText;

    /// <summary>
    /// The avatar instance currently attached, handed back to UserAvatarManager's pool when it is
    /// replaced.
    /// </summary>
    private GameObject avatar;
    private MivenoNetworkAnimator PlayerAnimator;

    #region USERNAME

    /// <summary>
    /// Only the owning client loads its avatar, listens for avatar changes and sends its username
    /// and role; every copy then updates its label and voice output and announces setup.
    /// </summary>
    private void Start()
    {
        if (isLocalPlayer)
        {
            //Get the avatar/username/role
            ChangeAvatar(MainManager.Instance.UserProfileSettings.avatarUrl);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.SelectedAvatarChanged, HandleSelectedAvatarChangedEvent);
            CmdSetUsername(MainManager.Instance.UserProfileSettings.username);
            CmdSetRole(MainManager.Instance.UserProfileSettings.role);
        }

        // Update username display for all clients
        UpdateUsernameDisplay(this.username);

        // Parent the audio output to the player object if it exists
        if (VoiceChatManager.Instance != null)
        {
            // The voice output is looked up by this object's netId narrowed to short; when one is
            // found it is reparented and centred, so the sound moves with the player.
            GameObject audioOutputObjectForID =
                VoiceChatManager.Instance.GetAudioOutputObjectForID((short)GetComponent<NetworkIdentity>().netId);

            if (audioOutputObjectForID != null)
            {
                audioOutputObjectForID.transform.SetParent(transform);
                audioOutputObjectForID.transform.localPosition = Vector3.zero;
            }
        }
        
        // Dispatched for every copy of every player, keyed by the GameObject's instance id.
        EventHub.Instance.DispatchObjectSpecificEvent(ELocalEvent.PlayerObjectSetupCompleted, this,gameObject.GetInstanceID());

        //Dispatch an event to let the manager know that its local player object has spawned
        if(GetComponent<NetworkIdentity>().isLocalPlayer)
        {
            // Only the owning client announces its own spawned player.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned,this);
        }
        
        //Get the animator that is attached to it
        PlayerAnimator = GetComponent<MivenoNetworkAnimator>();
    }

    /// <summary>
    /// Runs on the server; writing the SyncVar sends it out and fires OnUsernameChanged on the
    /// clients.
    /// </summary>
    [Command]
    void CmdSetUsername(string newUsername)
    {
        username = newUsername;
    }

    [Command]
    void CmdSetRole(string newRole)
    {
        // A null role is stored as an empty string.
        role = newRole ?? "";
    }

    void OnUsernameChanged(string oldUsername, string newUsername)
    {
        UpdateUsernameDisplay(newUsername);
    }

    /// <summary>
    /// When usernameText is unassigned, the name is not shown.
    /// </summary>
    void UpdateUsernameDisplay(string name)
    {
        if (usernameText != null)
        {
            usernameText.text = name;
        }
    }

    #endregion

    #region LOAD URL

    //This gets called when the local player sends a URL to load
    //This method is responsible for forwarding the same URL request to all other Connected Users/PlayerObjects 
    [Command]
    public void CmdRequestLoadUrlForAll(string url)
    {
        // Checked on the server before broadcasting; a rejected URL is only logged and no client
        // is contacted.
        if (IsValidUrl(url))
        {
            // Relay the validated URL to all clients
            RpcLoadUrlForAll(url);
        }
        else
        {
            // Log the invalid URL attempt on the server
            Debug.LogWarning("Invalid URL received: " + url);
        }
    }

    // Utility method to validate the URL
    private bool IsValidUrl(string url)
    {
        Uri uriResult;
        // Accepted only when the URL is absolute, uses https and its host matches one of the two
        // fixed names, ignoring case; relative strings and http links return false.
        if (Uri.TryCreate(url, UriKind.Absolute, out uriResult))
        {
            bool isHttps = uriResult.Scheme == Uri.UriSchemeHttps;
            bool isMiro = uriResult.Host.Equals("miro.com", StringComparison.OrdinalIgnoreCase) ||
                          uriResult.Host.Equals("www.miro.com", StringComparison.OrdinalIgnoreCase);

            return isHttps && isMiro;
        }

        return false;
    }

    // This is called on ALL Clients, whenever the SERVER calls it
    // The SERVER receives the CmdRequestLoadUrlForAll() from its own PlayerObject, and forwards it to all other clients
    [ClientRpc]
    void RpcLoadUrlForAll(string url)
    {
        // This needs to find the local Component because it needs to pass on the correct PlayerId information in order to disable input
        // This is only used in the WideScreen space ontews
        LoadURLforAll loadURLforAll = FindObjectOfType<LoadURLforAll>();
        // The first LoadURLforAll found in the scene receives the URL; if there is none, an error
        // is logged and nothing loads.
        if (loadURLforAll != null)
        {
            loadURLforAll.LoadUrl(url);
        }
        else
        {
            Debug.LogError("LoadURLforAll component not found in the scene.");
        }
    }

    /// <summary>
    /// Unlike CmdRequestLoadUrlForAll, any host passes; the canvas index and private flag are
    /// forwarded unchanged.
    /// </summary>
    [Command]
    public void CmdRelayLoadUrlToRoom(string url, int canvasIndexNumber, bool isPrivate)
    {
        // Only https addresses are relayed, as the LoadURL button offers them
        if (Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult) && uriResult.Scheme == Uri.UriSchemeHttps)
        {
            // Broadcast to all clients in the room
            RpcRequestLoadUrlForRoom(url, canvasIndexNumber, isPrivate);
        }
        else
        {
            Debug.LogWarning("Invalid URL received: " + url);
        }
    }
    

    [ClientRpc]
    public void RpcRequestLoadUrlForRoom(string url, int canvasIndexNumber, bool isPrivate)
    {
        Debug.Log("[RpcRequestLoadUrlForRoom] Called on PlayerComponent");
        Debug.Log($"[RpcRequestLoadUrlForRoom] url={url}");

        // This RPC runs on the sender's player object, so isLocalPlayer is true only on the
        // sender's client. A public URL therefore loads once per client through that client's own
        // player, while a private one loads only on the sender's client.
        foreach (NetworkIdentity identity in NetworkClient.spawned.Values)
        {
            PlayerComponent player = identity.GetComponent<PlayerComponent>();
            if (player != null)
            {
                Debug.Log($"[RpcRequestLoadUrlForRoom] Checking player {player.username} (netId={identity.netId})");

                // Each client loads once, through its own player; a private URL only on the sender's client.
                if (player.isLocalPlayer && (!isPrivate || isLocalPlayer))
                {
                    Debug.Log($"[RpcRequestLoadUrlForRoom] MATCH: Executing load for {player.username} (netId={identity.netId})");
                    player.LocalLoadUrl(url, canvasIndexNumber, isPrivate);
                }
            }
        }
    }
    
    /// <summary>Runs on this client alone (called from the room relay above).</summary>
    public void LocalLoadUrl(string url, int canvasIndexNumber, bool isPrivate)
    {
        // Every group in the scene is scanned, and the first one whose canvasIndexNumber matches
        // gets the URL. If no group matches, nothing happens and nothing is logged.
        VuplexGroupInfo[] vuplexGroups = FindObjectsOfType<VuplexGroupInfo>();
        foreach (var group in vuplexGroups)
        {
            if (group.canvasIndexNumber == canvasIndexNumber)
            {
                // The search includes inactive children; either way the method returns after the
                // first matching group.
                var loader = group.GetComponentInChildren<LoadURLforAll>(true);
                if (loader != null)
                {
                    loader.OnTargetLoadUrl(url, isPrivate);
                    return;
                }
                else
                {
                    Debug.LogError($"No LoadURLforAll found under VuplexGroupInfo with index {canvasIndexNumber}");
                    return;
                }
            }
        }
    }

    #endregion

    #region ANIMATION
    /// <summary>
    /// Method called from the player avatar to play animations
    /// </summary>
    /// <param name="animation"></param>
    /// <param name="playbackSpeed"></param>
    /// <param name="onLayer"></param>
    /// <param name="onAnimationFinished"></param>
    public void PlayAnimation(EAnimationID animation,float playbackSpeed = 1f, EAnimationLayers onLayer = EAnimationLayers.FullBody,
        Action onAnimationFinished = null)
    {
        // Does nothing until Start has fetched the animator, or when the component is missing.
        if (PlayerAnimator != null)
        {
            PlayerAnimator.PlayAnimation(animation, playbackSpeed, onLayer, onAnimationFinished);
        }
    }

    #endregion

    #region AVATAR

    //Called from local user to change the avatar using UI
    public void ChangeAvatar(string newAvatarURL)
    {
        // Only the owning client acts, and passing the current URL again is ignored.
        if (isLocalPlayer && newAvatarURL != avatarUrl)
        {
            // The old instance goes back to the pool under its old URL before the field changes.
            if (!String.IsNullOrEmpty(avatarUrl) && avatar != null)
            {
                UserAvatarManager.Instance.PoolAvatar(avatarUrl, avatar);
            }
            
            avatarUrl = newAvatarURL;
            // If the avatar is ready it is set up at once; otherwise OnAvatarLoaded receives it
            // later.
            if (UserAvatarManager.Instance.TryGetAvatarInstance(newAvatarURL, out avatar,OnAvatarLoaded))
            {
                SetupUserAvatar(avatar);
            }
        }
    }
    
    /// <summary>
    /// Called from when event fires from outside this class, in cases like editing avatars in webview
    /// </summary>
    /// <param name="avatarURL"></param>
    private void HandleSelectedAvatarChangedEvent(object avatarURL)
    {
        // The event payload is expected to be the URL string.
        ChangeAvatar((string)avatarURL);
    }
    
    //Need to create a seperate method for this,so the hook types match properly (old: string, new: string)
    /// <summary>
    /// Called from SyncVar Hooks on all clients but not the local player,(Since it is being handled locally right away in Changeavatar())
    /// </summary>
    /// <param name="oldAvatarUrl"></param>
    /// <param name="newAvatarUrl"></param>
    private void OnAvatarUrlChanged(string oldAvatarUrl, string newAvatarUrl)
    {
        /* The reason we are still checking for non local players is to eliminate dependency on syncvar hooks
         even if syncvar hooks change in the future our avatarchanging will work properly since we are not depending on
         it to run only for non local players */
        if (!isLocalPlayer)
        {
            // Mirrors ChangeAvatar for remote copies, using the hook's old value as the pool key.
            if (!String.IsNullOrEmpty(oldAvatarUrl) && avatar != null)
            {
                UserAvatarManager.Instance.PoolAvatar(oldAvatarUrl, avatar);
            }
            
            if (UserAvatarManager.Instance.TryGetAvatarInstance(newAvatarUrl, out avatar, OnAvatarLoaded))
            {
                SetupUserAvatar(avatar);
            }
        }
    }

    private void OnDestroy()
    {
        // Every copy unsubscribes, including ones that never subscribed in Start.
        if (GetComponent<NetworkIdentity>().isLocalPlayer)
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed,this);
        }
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.SelectedAvatarChanged, HandleSelectedAvatarChangedEvent);
    }

    private void OnAvatarLoaded(string url, GameObject avatar)
    {
        // Storing the instance lets the next avatar change return it to the pool.
        this.avatar = avatar;
        SetupUserAvatar(avatar);
    }

    void SetupUserAvatar(GameObject userAvatar)
    {
        // The avatar is placed at the player's origin with no rotation, and the network animator
        // is rebound to the avatar's Animator.
        userAvatar.transform.SetParent(transform);
        userAvatar.transform.localPosition = Vector3.zero;
        userAvatar.transform.localRotation = Quaternion.identity;
        
        GetComponent<MivenoNetworkAnimator>().SetupAnimator(userAvatar.GetComponent<Animator>());
        
        // The render queue 3999 is set on the material of the first skinned mesh renderer in the
        // avatar.
        userAvatar.GetComponentInChildren<SkinnedMeshRenderer>().material.renderQueue = 3999;
    }

    #endregion
}
