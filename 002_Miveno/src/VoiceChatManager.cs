using System;
using System.Collections.Generic;
using System.Linq;
using Adrenak.UniMic;
using Adrenak.UniVoice;
using Mirror;
using UnityEngine;
using _Miveno.Scripts.UI;
using _Miveno.Scripts.UniNet;
using Object = UnityEngine.Object;

/// <summary>
/// Manages voice chat functionality, including peer management, audio transmission, and mute controls.
/// </summary>
public class VoiceChatManager : MonoBehaviour, IChatroomNetwork
{
    public static VoiceChatManager Instance;

    public event Action OnCreatedChatroom;
    public event Action<Exception> OnChatroomCreationFailed;
    public event Action OnClosedChatroom;
    public event Action<short> OnJoinedChatroom;
    public event Action<Exception> OnChatroomJoinFailed;
    public event Action OnLeftChatroom;
    public event Action<short> OnPeerJoinedChatroom;
    public event Action<short> OnPeerLeftChatroom;
    public event Action<short, ChatroomAudioSegment> OnAudioReceived;
    public event Action<short, ChatroomAudioSegment> OnAudioSent;

    /// <summary>
    /// The local player's unique ID, or 0 if there is no local player.
    /// </summary>
    public short OwnID => NetworkClient.localPlayer != null ? (short)NetworkClient.localPlayer.netId : (short)0;

    /// <summary>
    /// Gets the list of connected peers' IDs.
    /// </summary>
    public List<short> PeerIDs => peerIDs;
    /// <summary>
    /// peerIDs and ConnectionIDs are parallel lists: the entry at index i in one belongs to the
    /// entry at index i in the other. Every add, remove or replace must keep both in step, or
    /// lookups by IndexOf pair the wrong peer and connection.
    /// </summary>
    private List<short> peerIDs = new List<short>();
    private List<int> ConnectionIDs = new List<int>();

    [SerializeField]
    public AnimationCurve playerAudioCurve;
    [SerializeField]
    public float maxPlayerAudioDistance = 15f;
    [SerializeField]
    private bool DebugLogs;
    [SerializeField]
    private bool displayGUI = true;
    public bool SpatialAudio = true;
    /// <summary>With the profile's pushToTalkEnabled, holding this key sends a muted microphone.</summary>
    [SerializeField]
    private KeyCode pushToTalkKey = KeyCode.V;
    private bool pushToTalkHeld;

    public ChatroomAgent chatRoomAgent;

    #region MonoBehaviour Methods

    private void Awake()
    {
        Instance = this;

        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.NetworkEvent, HandleNetworkEvent);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicDeviceChanged, OnMicDeviceChanged);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, OnMicStateChanged);
    }

    /// <summary>
    /// Push-to-talk: while the profile has it on, the badge shows the key, and holding it unmutes a muted
    /// microphone until the key is let go.
    /// </summary>
    private void Update()
    {
        bool pushToTalk = chatRoomAgent != null && MainManager.Instance.UserProfileSettings.pushToTalkEnabled;
        if (pushToTalk)
            PushToTalkHintBadge.Show(pushToTalkKey);
        else
            PushToTalkHintBadge.Hide();

        bool held = pushToTalk && Input.GetKey(pushToTalkKey);
        if (held && !pushToTalkHeld && chatRoomAgent.MuteSelf)
        {
            pushToTalkHeld = true;
            ToggleOwnMuteState();
        }
        else if (!held && pushToTalkHeld)
        {
            pushToTalkHeld = false;
            if (chatRoomAgent != null && !chatRoomAgent.MuteSelf)
                ToggleOwnMuteState();
        }
    }

    /// <summary>
    /// The mute state set elsewhere (the options' toggle) reaches the agent; its own dispatches change nothing.
    /// </summary>
    private void OnMicStateChanged(object obj)
    {
        if (chatRoomAgent != null)
            chatRoomAgent.MuteSelf = (bool)obj;
    }

    /// <summary>
    /// Handles setting the new mic device.
    /// </summary>
    private void OnMicDeviceChanged(object obj)
    {
        string device = (string)obj;
        // Devices that are not in the list give -1 and are ignored, so the current device stays in
        // use.
        int deviceIndex = Mic.Instance.Devices.IndexOf(device);

        if(deviceIndex >= 0)
        {
            Mic.Instance.SetDeviceIndex(deviceIndex);
            Debug.Log("Mic Device Changed to: " + device);
        }

    }

    private void CreateNewChatroomAgent()
    {
        chatRoomAgent = new ChatroomAgent(
            network: this,
            input: new MivenoUniVoiceUniMicInput(MainManager.Instance.UserProfileSettings.inputDeviceIndex, Config.Instance.VoiceChatSettings.Frequency, Config.Instance.VoiceChatSettings.SampleSize),
            outputFactory: new MivenoUniVoiceAudioSourceOutput.Factory());

        // Mute mic by default
        chatRoomAgent.MuteSelf = true;
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, chatRoomAgent.MuteSelf);
    }

    /// <summary>
    /// Handles network events, such as starting or stopping the server, client connections, and disconnections.
    /// </summary>
    /// <param name="args">The network event arguments.</param>
    private void HandleNetworkEvent(object args)
    {
        var eventArgs = (NetworkEventArgs)args;
        if(DebugLogs) Debug.Log("Voice Chat Manager Received Network event: " + eventArgs.networkEventType.ToString());

        switch (eventArgs.networkEventType)
        {
            case NetworkEventType.OnStartServer:
                CreateNewChatroomAgent();
                OnCreatedChatroom?.Invoke();

                NetworkServer.RegisterHandler<AudioSegmentNetworkMessage>(OnAudioSegmentReceivedOnServer);
                break;

            case NetworkEventType.OnStopServer:
                OnClosedChatroom?.Invoke();
                peerIDs.Clear();
                ConnectionIDs.Clear();
                NetworkServer.UnregisterHandler<AudioSegmentNetworkMessage>();
                break;

            case NetworkEventType.OnClientConnect:
                // A host reaches here after OnStartServer and keeps the agent made there.
                if (chatRoomAgent == null)
                    CreateNewChatroomAgent();
                OnJoinedChatroom?.Invoke(OwnID);

                RegisterClientNetworkHandlers();

                break;

            case NetworkEventType.OnClientDisconnect:
                DestroyChatroomAgent();
                UnregisterClientNetworkHandlers();

                OnLeftChatroom?.Invoke();

                break;

            // Host and clients can receive this event
            case NetworkEventType.OnServerAddPlayer:
                // These cases run only where a server is running, so on a host they also cover the
                // host's own player.
                peerIDs.Add(eventArgs.playerID);
                ConnectionIDs.Add(eventArgs.connectionID);

                // The full peer list goes to all clients before the join event is sent, so clients
                // that add audio outputs on the join event already hold the current list.
                NetworkServer.SendToAll(new PeerListSyncArgs(peerIDs, ConnectionIDs));
                NetworkServer.SendToAll(eventArgs);
                break;

            // Host and clients can receive this event
            case NetworkEventType.OnServerDisconnect:
                // Each list's Remove takes out the first equal value, separately from the other
                // list. This keeps the lists paired only while each player ID and each connection
                // ID occurs once.
                peerIDs.Remove(eventArgs.playerID);
                ConnectionIDs.Remove(eventArgs.connectionID);

                NetworkServer.SendToAll(new PeerListSyncArgs(peerIDs, ConnectionIDs));
                NetworkServer.SendToAll(eventArgs);
                break;
        }
    }

    private void DestroyChatroomAgent()
    {
        chatRoomAgent?.Dispose();
        chatRoomAgent = null;
        // Destroy mic object
        Destroy(Mic.Instance.gameObject);
    }

    /// <summary>
    /// Unregisters all client-side network handlers.
    /// </summary>
    private static void UnregisterClientNetworkHandlers()
    {
        NetworkClient.UnregisterHandler<NetworkEventArgs>();
        NetworkClient.UnregisterHandler<PeerListSyncArgs>();
        NetworkClient.UnregisterHandler<AudioSegmentNetworkMessage>();
    }

    /// <summary>
    /// Registers client-side network handlers for various messages.
    /// </summary>
    private void RegisterClientNetworkHandlers()
    {
        NetworkClient.RegisterHandler<NetworkEventArgs>(OnNetworkEvent);
        NetworkClient.RegisterHandler<PeerListSyncArgs>(OnSyncPeerList);
        NetworkClient.RegisterHandler<AudioSegmentNetworkMessage>(OnAudioSegmentReceived);
    }

    /// <summary>
    /// Handles network events related to peers joining or leaving.
    /// </summary>
    /// <param name="args">The network event arguments.</param>
    private void OnNetworkEvent(NetworkEventArgs args)
    {
        switch (args.networkEventType)
        {
            case NetworkEventType.OnServerAddPlayer:
                // The local player's own join is skipped, so no output is set up for it, and so is a
                // peer the list sync (sent first) has already set up.
                if (args.playerID != OwnID && !chatRoomAgent.PeerSettings.ContainsKey(args.playerID))
                {
                    OnPeerJoinedChatroom?.Invoke(args.playerID);
                    AssignAudioSourceToMixer(args.playerID);
                }
                break;

            case NetworkEventType.OnServerDisconnect:
                OnPeerLeftChatroom?.Invoke(args.playerID);
                break;
        }
    }

    /// <summary>
    /// Synchronizes the list of connected peers' IDs.
    /// </summary>
    /// <param name="args">The peer list synchronization arguments.</param>
    private void OnSyncPeerList(PeerListSyncArgs args)
    {
        if (DebugLogs) Debug.Log("Client Received PeerListSyncArgs: ");

        // The server's lists replace the local ones. Peers not yet in PeerSettings get a join
        // event and a mixer group here, which covers peers who joined before this client did.
        peerIDs = args.PeerIDs;
        ConnectionIDs = args.ConnectionIDs;

        if (chatRoomAgent != null)
        {
            for (int i = 0; i < peerIDs.Count; i++)
            {
                // Skips peers that are already set up and skips the local player, so no output is
                // created for one's own voice.
                if (!chatRoomAgent.PeerSettings.ContainsKey(peerIDs[i]) && peerIDs[i] != OwnID)
                {
                    OnPeerJoinedChatroom?.Invoke(peerIDs[i]);
                    AssignAudioSourceToMixer(PeerIDs[i]);
                }
            }
        }
    }

    /// <summary>
    /// Handles receiving an audio segment message on the server.
    /// </summary>
    /// <param name="clientConnection">The connection the message was received on.</param>
    /// <param name="args">The audio segment data.</param>
    private void OnAudioSegmentReceivedOnServer(NetworkConnectionToClient clientConnection, AudioSegmentNetworkMessage args)
    {
        // Only relay segments whose sender is the player owned by this connection
        if (clientConnection.identity == null || (short)clientConnection.identity.netId != args.sender)
        {
            if (DebugLogs) Debug.LogWarning("Dropped audio segment with mismatched sender from connection " + clientConnection.connectionId);
            return;
        }

        try
        {
            // Looks up the recipient's connection by its index in the parallel lists. An unknown
            // recipient gives IndexOf -1, the list indexer then throws, and the catch below drops
            // the segment. Channel 1 is used for unreliable sends and channel 0 for reliable ones.
            NetworkServer.connections[ConnectionIDs[PeerIDs.IndexOf(args.recipient)]].Send(args, Config.Instance.VoiceChatSettings.PackageSendType == PackageSendType.Unreliable ? 1 : 0);
        }
        catch(Exception e)
        {
            Debug.LogError("Error sending audio segment to client: " + e.Message);
        }
    }

    /// <summary>
    /// Handles receiving an audio segment message on the client.
    /// </summary>
    /// <param name="args">The audio segment data.</param>
    private void OnAudioSegmentReceived(AudioSegmentNetworkMessage args)
    {
        // Copies the network message into the agent's segment type; the recipient is left out
        // because this client is the recipient.
        ChatroomAudioSegment segment = new ChatroomAudioSegment
        {
            segmentIndex = args.segmentIndex,
            frequency = args.frequency,
            channelCount = args.channelCount,
            samples = args.samples
        };

        // Control audio spatiality
        GetAudioSourceObjectForID(args.sender).spatialBlend = args.SpatialAudio ? 1 : 0;

        // Trigger audioRecieved event
        OnAudioReceived?.Invoke(args.sender, segment);
    }

    #endregion

    /// <summary>
    /// Assigns an audio source to the appropriate mixer group.
    /// </summary>
    /// <param name="peerID">The ID of the peer whose audio source is being assigned.</param>
    private void AssignAudioSourceToMixer(short peerID)
    {
        // Find audio mixer group and assign it to the clients audio output
        GetAudioSourceObjectForID(peerID).outputAudioMixerGroup = Config.Instance.VoiceChatSettings.AudioMixerGroup;
    }

    public void CloseChatroom(object data = null)
    {
    }

    public void Dispose()
    {
    }

    public void HostChatroom(object data = null)
    {
    }

    public void JoinChatroom(object data = null)
    {
    }

    public void LeaveChatroom(object data = null)
    {
    }

    /// <summary>
    /// Sends an audio segment to a specific recipient.
    /// </summary>
    /// <param name="recipient">The ID of the recipient.</param>
    /// <param name="data">The audio segment data.</param>
    public void SendAudioSegment(short recipient, ChatroomAudioSegment data)
    {
         // The announcement flag goes with each segment, so receivers pick 2D or 3D playback for
         // every segment.
         NetworkClient.Send(new AudioSegmentNetworkMessage(OwnID, recipient, data, SpatialAudio));
         OnAudioSent?.Invoke(recipient, data);
    }
    #region UI Audio Info

    public GameObject GetChatRoomAgentMicObject()
    {
        return Mic.Instance.gameObject;
    }

    public GameObject GetAudioOutputObjectForID(short peerID)
    {
        if (chatRoomAgent != null && chatRoomAgent.PeerOutputs.ContainsKey(peerID))
            return ((MivenoUniVoiceAudioSourceOutput)chatRoomAgent.PeerOutputs[peerID]).gameObject;
        return null;
    }

    public AudioSource GetAudioSourceObjectForID(short peerID)
    {
        if (chatRoomAgent != null && chatRoomAgent.PeerOutputs.ContainsKey(peerID))
            return ((MivenoUniVoiceAudioSourceOutput)chatRoomAgent.PeerOutputs[peerID]).AudioSource;
        return null;
    }

    /// <summary>
    /// Gets the mute status of a specific peer.
    /// </summary>
    /// <param name="peerID">The ID of the peer.</param>
    /// <returns>True if the peer is muted, false otherwise.</returns>
    public bool GetMuteStatusForID(short peerID)
    {
        // MuteThem si per each client muted
        return chatRoomAgent.PeerSettings[peerID].muteThem;
    }

    /// <summary>
    /// Sets the mute status of a specific peer.
    /// </summary>
    /// <param name="peerID">The ID of the peer.</param>
    /// <param name="state">True to mute the peer, false to unmute.</param>
    public void SetMuteStatusForID(short peerID, bool state)
    {
        chatRoomAgent.PeerSettings[peerID].muteThem = state;
    }
    
    /// <summary>
    /// Gets the peer ID for a specific connection.
    /// </summary>
    /// <param name="connectionID">The connection ID of the peer.</param>
    /// <returns>The ID of the peer.</returns>
    public short GetPeerID(int connectionID)
    {
        // Throws if the connection is unknown, because IndexOf then returns -1.
        return peerIDs[ConnectionIDs.IndexOf(connectionID)];
    }
    
    /// <summary>
    /// Sets the mute status of the local client for a specific peer.
    /// </summary>
    /// <param name="peerID">The ID of the peer.</param>
    /// <param name="state">True to mute the peer, false to unmute.</param>
    public void SetOwnMuteStatusForID(short peerID, bool state)
    {
        if (chatRoomAgent.PeerSettings.ContainsKey(peerID))
        {
            chatRoomAgent.PeerSettings[peerID].muteSelf = state;
        }
    }

    /// <summary>
    /// Toggles the mute state of the own client.
    /// </summary>
    public void ToggleOwnMuteState()
    {
        chatRoomAgent.MuteSelf = !chatRoomAgent.MuteSelf;
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, chatRoomAgent.MuteSelf);
    }

    /// <summary>
    /// Gets the mute status of the own client.
    /// </summary>
    /// <returns>True if the own client is muted, false otherwise.</returns>
    public bool GetOwnMuteStatus()
    {
        return chatRoomAgent.MuteSelf;
    }

    /// <summary>
    /// Gets the volume level of a specific peer.
    /// </summary>
    /// <param name="peerID">The ID of the peer.</param>
    /// <returns>The volume level of the peer, ranging from 0.0f to 1.0f.</returns>
    public float GetVolumeLevelForID(short peerID)
    {
        // Throws if the peer has no output yet, because the lookup then returns null.
        return GetAudioSourceObjectForID(peerID).volume;
    }

    /// <summary>
    /// Sets the volume level of a specific peer.
    /// </summary>
    /// <param name="peerID">The ID of the peer.</param>
    /// <param name="volume">The volume level, ranging from 0.0f to 1.0f.</param>
    public void SetVolumeLevelForID(short peerID, float volume)
    {
        // The value is held to the range 0 to 1, so 1.4 becomes 1 and -0.2 becomes 0.
        GetAudioSourceObjectForID(peerID).volume = Mathf.Clamp01(volume);
    }

    /// <summary>
    /// Toggles the Announcement state, allowing the local client to speak to all peers.
    /// </summary>
    public void ToggleAnnouncementState()
    {
        // SpatialAudio true means normal positional voice, so turning announcement on sets it to
        // false; the event carries whether the announcement is on.
        SpatialAudio = !SpatialAudio;
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.AnnouncementStateChanged, !SpatialAudio);

        // Toggling back to spatial also unmutes a muted mic; it never mutes it.
        if(chatRoomAgent.MuteSelf)
        {
            // Announcement requires unmuted mic
            ToggleOwnMuteState();
        }
    }

    #endregion
    
    private void OnGUI()
    {
        if (displayGUI)
        {
            GUILayout.BeginVertical();

            GUILayout.Label("Own Player ID: " + OwnID.ToString());
            GUILayout.Label("PlayerList:");

            for (int j = 0; j < PeerIDs.Count; j++)
            {
                // Indexes ConnectionIDs with the peer index, which assumes both lists have the
                // same length.
                GUILayout.Label("Player ID: " + peerIDs[j].ToString() + " ConnectionID: " + ConnectionIDs[j].ToString());
            }

            if (chatRoomAgent != null)
            {
                GUILayout.Label("ChatroomAgent Muted: " + chatRoomAgent.MuteSelf.ToString());
                GUILayout.Label("ChatroomAgent Others Muted: " + chatRoomAgent.MuteOthers.ToString());

                foreach (KeyValuePair<short, ChatroomPeerSettings> entry in chatRoomAgent.PeerSettings)
                {
                    GUILayout.Label("AllowOutgoingAudioToPeer: " + entry.Key.ToString() + ": " + (!entry.Value.muteSelf).ToString());
                    GUILayout.Label("AllowIncomingAudioFromPeer: " + entry.Key.ToString() + ": " + (!entry.Value.muteThem).ToString());
                }
            }

            GUILayout.EndVertical();
        }
    }
}
