using Mirror;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// A network lifecycle event: the payload of EGlobalEvent.NetworkEvent, and the message the
    /// server sends to all clients when a player joins or leaves.
    /// </summary>
    public struct NetworkEventArgs : NetworkMessage
    {
        public NetworkEventType networkEventType;
        /// <summary>The player's net id (as short); 0 where no player is involved.</summary>
        public short playerID;
        /// <summary>The player's connection id on the server.</summary>
        public int connectionID;

        public NetworkEventArgs(NetworkEventType networkEventType, short playerID = 0, int connectionID = 0)
        {
            this.networkEventType = networkEventType;
            this.playerID = playerID;
            this.connectionID = connectionID;
        }
    }
}
