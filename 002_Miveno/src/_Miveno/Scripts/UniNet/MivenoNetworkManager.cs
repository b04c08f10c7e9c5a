using Mirror;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// The room's network manager: tells the app of each network moment through
    /// EGlobalEvent.NetworkEvent, with the player's net id and connection where one is involved, and
    /// relays the text chat: an entered line goes to the server, which sends it to every client.
    /// </summary>
    public class MivenoNetworkManager : NetworkManager
    {
        public override void OnStartServer()
        {
            base.OnStartServer();
            NetworkServer.RegisterHandler<TextChatMessage>(OnTextChatMessageOnServer);
            DispatchNetworkEvent(NetworkEventType.OnStartServer);
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
            DispatchNetworkEvent(NetworkEventType.OnStopServer);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            NetworkClient.RegisterHandler<TextChatMessage>(OnTextChatMessage);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.ChatMessageEntered, SendTextChatMessage);
            DispatchNetworkEvent(NetworkEventType.OnStartClient);
        }

        public override void OnStopClient()
        {
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.ChatMessageEntered, SendTextChatMessage);
            base.OnStopClient();
        }

        public override void OnClientConnect()
        {
            base.OnClientConnect();
            DispatchNetworkEvent(NetworkEventType.OnClientConnect, NetworkClient.connection);
        }

        public override void OnClientDisconnect()
        {
            base.OnClientDisconnect();
            DispatchNetworkEvent(NetworkEventType.OnClientDisconnect, NetworkClient.connection);
        }

        /// <summary>
        /// Sent after the player is added, so the event carries the new player's net id.
        /// </summary>
        public override void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            base.OnServerAddPlayer(conn);
            DispatchNetworkEvent(NetworkEventType.OnServerAddPlayer, conn);
        }

        /// <summary>
        /// Sent before the base call destroys the player, while the connection still has it.
        /// </summary>
        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            DispatchNetworkEvent(NetworkEventType.OnServerDisconnect, conn);
            base.OnServerDisconnect(conn);
        }

        private void SendTextChatMessage(object text)
        {
            NetworkClient.Send(new TextChatMessage { text = (string)text });
        }

        /// <summary>
        /// The server names the sender after the player of the connection it came from.
        /// </summary>
        private void OnTextChatMessageOnServer(NetworkConnectionToClient conn, TextChatMessage message)
        {
            message.username = conn.identity.GetComponent<PlayerComponent>().username;
            NetworkServer.SendToAll(message);
        }

        private void OnTextChatMessage(TextChatMessage message)
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.ChatMessageReceived, message.username + ": " + message.text);
        }

        private static void DispatchNetworkEvent(NetworkEventType type, NetworkConnection conn = null)
        {
            short playerID = conn != null && conn.identity != null ? (short)conn.identity.netId : (short)0;
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.NetworkEvent,
                new NetworkEventArgs(type, playerID, conn != null ? conn.connectionId : 0));
        }
    }
}
