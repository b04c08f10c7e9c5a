using UnityEngine;

/// <summary>
/// Network settings asset holding the server url and the browser-stream relay's address.
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "NetworkSettings ", menuName = "Miveno/Settings/NetworkSettings ", order = 3)]
public class NetworkSettings : ScriptableObject
{
    public string url;

    /// <summary>
    /// Base address of the browser-stream relay (secure WebSocket, ending in "/ws/"); a stream's
    /// path ("ws1") follows it.
    /// </summary>
    public string streamRelayUrl;

    /// <summary>The local viewer page of a shared stream, told the relay to connect to.</summary>
    public string StreamViewerUrl => "streaming-assets://index.html?relay=" + streamRelayUrl;
}
