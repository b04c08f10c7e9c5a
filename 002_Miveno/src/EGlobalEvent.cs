/// <summary>
/// Events sent through the EventHub to every subscriber; the payload type is noted per value.
/// </summary>
public enum EGlobalEvent
{
    OpenUIPanel,                // OpenPanelEventArgs
    CloseUIPanel,               // ClosePanelEventArgs
    CloseUIWindow,              // unused
    GameStateChanged,           // GameState
    LocalPlayerObjectSpawned,   // PlayerComponent
    LocalPlayerObjectDestroyed, // PlayerComponent
    MicStateChanged,            // bool isMuted
    MicDeviceChanged,           // string device name
    AnnouncementStateChanged,   // bool
    ChatMessageEntered,         // string
    ChatMessageReceived,        // string
    FinishColoring,             // null
    NetworkEvent,               // NetworkEventArgs
    RegisterAudioZone,          // AudioZone
    UnregisterAudioZone,        // AudioZone
    SelectedAvatarChanged,      // string avatar url
    SpawnPlacementTestPrefab    // GameObject
}
