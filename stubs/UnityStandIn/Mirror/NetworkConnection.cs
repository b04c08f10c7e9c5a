// Stand-in of Mirror's connections. In host mode a send is delivered at once to the other side's handlers.
using System;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>One end of a client-server link.</summary>
    public abstract partial class NetworkConnection
    {
        /// <summary>The server's id of this connection (0 = the host's own client).</summary>
        public readonly int connectionId;

        /// <summary>The connection's player object, once added.</summary>
        public NetworkIdentity identity { get; internal set; }

        public bool isReady { get; internal set; }

        protected NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        /// <summary>Delivers the message to the other side's handler (synchronously here).</summary>
        public abstract void Send<T>(T message, int channelId = 0) where T : NetworkMessage;

        public abstract void Disconnect();

        public override string ToString() => "connection(" + connectionId + ")";
    }

    /// <summary>The server's end of a client's link; Send reaches that client's handlers.</summary>
    public partial class NetworkConnectionToClient : NetworkConnection
    {
        /// <summary>Null for the host's own client; for an attached peer, what the server sent it.</summary>
        internal readonly List<object> m_received;

        internal NetworkConnectionToClient(int connectionId, bool peer) : base(connectionId)
        {
            m_received = peer ? new List<object>() : null;
        }

        public string address => "127.0.0.1";

        public override void Send<T>(T message, int channelId = 0)
        {
            if (m_received != null)
            {
                m_received.Add(message);
            }
            else
            {
                NetworkClient.Deliver(message);
            }
        }

        public override void Disconnect()
        {
            if (m_received != null)
            {
                UnityStandIn.MirrorPeers.Disconnect(this);
            }
            else if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.StopHost();
            }
        }
    }

    /// <summary>The client's end of its link to the server; Send reaches the server's handlers.</summary>
    public partial class NetworkConnectionToServer : NetworkConnection
    {
        internal NetworkConnectionToServer() : base(0)
        {
        }

        public override void Send<T>(T message, int channelId = 0)
        {
            NetworkServer.Deliver(NetworkServer.localConnection, message);
        }

        public override void Disconnect()
        {
            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.StopClient();
            }
        }
    }
}
