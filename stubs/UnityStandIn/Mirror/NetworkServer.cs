// Stand-in of Mirror's NetworkServer: connections, message handlers, spawning and net ids (host mode, one process).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mirror
{
    /// <summary>The server half of the host: handlers get what clients send; spawned objects get net ids.</summary>
    public static partial class NetworkServer
    {
        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> s_handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        internal static uint s_nextNetId = 1;

        static NetworkServer()
        {
            HostMode.Hook();
        }

        public static bool active { get; internal set; }

        /// <summary>The host's own client's connection (id 0), while the host runs.</summary>
        public static NetworkConnectionToClient localConnection { get; internal set; }

        public static Dictionary<int, NetworkConnectionToClient> connections { get; } = new Dictionary<int, NetworkConnectionToClient>();

        public static Dictionary<uint, NetworkIdentity> spawned { get; } = new Dictionary<uint, NetworkIdentity>();

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : NetworkMessage
        {
            s_handlers[typeof(T)] = (conn, msg) => handler(conn, (T)msg);
        }

        public static bool UnregisterHandler<T>() where T : NetworkMessage => s_handlers.Remove(typeof(T));

        /// <summary>Sends the message to every connected client.</summary>
        public static void SendToAll<T>(T message, int channelId = 0, bool sendToReadyOnly = false) where T : NetworkMessage
        {
            if (!active)
            {
                Debug.LogWarning("NetworkServer.SendToAll: the server is not active.");
                return;
            }
            // The host's own client last: what its handler sends in turn reaches the others after this
            // message, as Mirror's queued sends keep the order.
            foreach (NetworkConnectionToClient conn in connections.Values.OrderBy(c => c == localConnection).ToArray())
            {
                if (!sendToReadyOnly || conn.isReady)
                {
                    conn.Send(message, channelId);
                }
            }
        }

        /// <summary>A message from a client's connection reaches the handler of its type.</summary>
        internal static void Deliver(NetworkConnectionToClient conn, object message)
        {
            if (!active || conn == null)
            {
                Debug.LogWarning("NetworkServer: no server to receive " + message?.GetType().Name + ".");
            }
            else if (s_handlers.TryGetValue(message.GetType(), out Action<NetworkConnectionToClient, object> h))
            {
                HostMode.Safe(() => h(conn, message));
            }
            else
            {
                Debug.LogWarning("NetworkServer: no handler for " + message.GetType().Name + ".");
            }
        }

        /// <summary>Gives the object a net id and starts it on the server, then on the host's client if it is ready.</summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity id = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (!active || id == null)
            {
                Debug.LogError("NetworkServer.Spawn: " + (active ? obj + " has no NetworkIdentity." : "the server is not active."));
                return;
            }
            if (id.netId != 0)
            {
                return;
            }
            if (!obj.activeSelf)
            {
                obj.SetActive(true);
            }
            id.netId = s_nextNetId++;
            id.connectionToClient = ownerConnection as NetworkConnectionToClient;
            spawned[id.netId] = id;
            HostMode.Track(id);
            foreach (NetworkBehaviour b in id.NetworkBehaviours)
            {
                HostMode.Safe(b.OnStartServer);
            }
            if (NetworkClient.active && NetworkClient.ready)
            {
                NetworkClient.StartObject(id);
            }
        }

        /// <summary>Makes player the connection's player object and spawns it owned by that connection.</summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity id = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (conn == null || id == null)
            {
                Debug.LogError("AddPlayerForConnection: " + player + " has no NetworkIdentity.");
                return false;
            }
            if (conn.identity != null)
            {
                Debug.LogWarning("AddPlayerForConnection: " + conn + " already has a player.");
                return false;
            }
            conn.identity = id;
            if (conn == localConnection)
            {
                NetworkClient.localPlayer = id;
                id.isLocalPlayer = true;
                NetworkClient.connection.identity = id;
            }
            Spawn(player, conn);
            return true;
        }

        /// <summary>Destroys the connection's player object, if any.</summary>
        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            if (conn?.identity != null)
            {
                Destroy(conn.identity.gameObject);
            }
            if (conn != null)
            {
                conn.identity = null;
            }
        }

        /// <summary>Stops the object on clients and server, then destroys it.</summary>
        public static void Destroy(GameObject obj)
        {
            NetworkIdentity id = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (id != null)
            {
                HostMode.Unspawn(id);
            }
            Object.Destroy(obj);
        }

        /// <summary>Stops the object on clients and server and forgets its net id; it stays in the scene.</summary>
        public static void UnSpawn(GameObject obj)
        {
            NetworkIdentity id = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (id != null)
            {
                HostMode.Unspawn(id);
                id.isLocalPlayer = false;
            }
        }

        /// <summary>Ends the server: connections and handlers are dropped, the spawned objects the scene
        /// holds are reset, the others (spawned from prefabs) destroyed.</summary>
        public static void Shutdown()
        {
            foreach (NetworkIdentity id in spawned.Values.ToArray())
            {
                HostMode.Unspawn(id);
                if (!id.m_sceneObject)
                {
                    Object.Destroy(id.gameObject);
                }
                else if (id.m_disabledInScene)
                {
                    id.gameObject.SetActive(false);
                }
            }
            ResetState();
        }

        internal static void ResetState()
        {
            active = false;
            connections.Clear();
            spawned.Clear();
            s_handlers.Clear();
            localConnection = null;
        }
    }
}
