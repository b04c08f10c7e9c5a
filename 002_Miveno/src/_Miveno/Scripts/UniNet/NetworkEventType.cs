namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// The network manager's lifecycle moments sent as EGlobalEvent.NetworkEvent.
    /// </summary>
    public enum NetworkEventType
    {
        OnStartServer,
        OnStopServer,
        OnStartClient,
        OnClientConnect,
        OnClientDisconnect,
        OnServerAddPlayer,
        OnServerDisconnect
    }
}
