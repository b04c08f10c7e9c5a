// Stand-in of Mirror's NetworkClient: the host's own client (host mode, one process).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>The client half of the host: its handlers get what the server sends; Send reaches the server's handlers.</summary>
    public static partial class NetworkClient
    {
        static readonly Dictionary<Type, Action<object>> s_handlers = new Dictionary<Type, Action<object>>();

        static NetworkClient()
        {
            HostMode.Hook();
        }

        public static bool active { get; internal set; }
        public static bool isConnected => active && connection != null;
        public static bool ready { get; internal set; }

        public static NetworkConnection connection { get; internal set; }

        /// <summary>This client's player object, once the server added it.</summary>
        public static NetworkIdentity localPlayer { get; internal set; }

        /// <summary>The objects this client knows, by net id.</summary>
        public static Dictionary<uint, NetworkIdentity> spawned { get; } = new Dictionary<uint, NetworkIdentity>();

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : NetworkMessage
        {
            s_handlers[typeof(T)] = msg => handler((T)msg);
        }

        public static bool UnregisterHandler<T>() where T : NetworkMessage => s_handlers.Remove(typeof(T));

        /// <summary>Sends the message to the server's handler of its type.</summary>
        public static void Send<T>(T message, int channelId = 0) where T : NetworkMessage
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient.Send: not connected.");
                return;
            }
            connection.Send(message, channelId);
        }

        /// <summary>A message from the server reaches the handler of its type.</summary>
        internal static void Deliver(object message)
        {
            if (!active)
            {
                return;
            }
            if (s_handlers.TryGetValue(message.GetType(), out Action<object> h))
            {
                HostMode.Safe(() => h(message));
            }
            else
            {
                Debug.LogWarning("NetworkClient: no handler for " + message.GetType().Name + ".");
            }
        }

        /// <summary>Tells the server this client is ready: the spawned objects start on it.</summary>
        public static bool Ready()
        {
            if (!isConnected || ready)
            {
                return false;
            }
            ready = true;
            connection.isReady = true;
            NetworkServer.localConnection.isReady = true;
            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnServerReady(NetworkServer.localConnection);
            }
            foreach (NetworkIdentity id in new List<NetworkIdentity>(NetworkServer.spawned.Values))
            {
                StartObject(id);
            }
            return true;
        }

        /// <summary>Asks the server for this client's player: NetworkManager.OnServerAddPlayer runs at the start of the
        /// next frame, as the request would arrive after the current callbacks (e.g. handlers registered in OnClientConnect).</summary>
        public static bool AddPlayer()
        {
            if (!ready || localPlayer != null)
            {
                return false;
            }
            NetworkConnectionToClient conn = NetworkServer.localConnection;
            UnityStandIn.Engine.Post(() =>
            {
                if (conn == NetworkServer.localConnection && conn.identity == null && NetworkManager.singleton != null)
                {
                    NetworkManager.singleton.OnServerAddPlayer(conn);
                }
            });
            return true;
        }

        /// <summary>The object appears on this client: OnStartClient, and OnStartLocalPlayer for its own player.</summary>
        internal static void StartObject(NetworkIdentity id)
        {
            if (spawned.ContainsKey(id.netId))
            {
                return;
            }
            spawned[id.netId] = id;
            foreach (NetworkBehaviour b in id.NetworkBehaviours)
            {
                HostMode.Safe(b.OnStartClient);
            }
            if (id == localPlayer)
            {
                foreach (NetworkBehaviour b in id.NetworkBehaviours)
                {
                    HostMode.Safe(b.OnStartLocalPlayer);
                }
            }
        }

        internal static void ResetState()
        {
            active = false;
            ready = false;
            connection = null;
            localPlayer = null;
            spawned.Clear();
            s_handlers.Clear();
        }
    }
}
