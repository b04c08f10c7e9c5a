// Stand-in of Mirror's NetworkManager: starts and stops the host (server and own client in one
// process) and calls the overrides on the way; there is no transport, so a remote client or server cannot be reached.
using System.Linq;
using UnityEngine;

namespace Mirror
{
    /// <summary>Runs the host; subclasses override the On* callbacks.</summary>
    public partial class NetworkManager : MonoBehaviour
    {
        internal static NetworkManager s_singleton;

        /// <summary>The manager of the scene (the last one awoken, else the first found).</summary>
        public static NetworkManager singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = FindObjectOfType<NetworkManager>();
                }
                return s_singleton;
            }
        }

        /// <summary>Spawned for each client by the default OnServerAddPlayer; needs a NetworkIdentity.</summary>
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public string networkAddress = "localhost";
        public int maxConnections = 100;

        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

        public virtual void Awake()
        {
            s_singleton = this;
        }

        /// <summary>Starts the server, spawns the scene's active NetworkIdentity objects, then connects the host's own client.</summary>
        public void StartHost()
        {
            if (NetworkServer.active)
            {
                Debug.LogWarning("StartHost: the server is already running.");
                return;
            }
            s_singleton = this;
            StartServer();
            OnStartHost();
            NetworkServer.localConnection = new NetworkConnectionToClient(0, false);
            NetworkServer.connections[0] = NetworkServer.localConnection;
            NetworkClient.connection = new NetworkConnectionToServer();
            NetworkClient.active = true;
            OnStartClient();
            OnServerConnect(NetworkServer.localConnection);
            OnClientConnect();
        }

        public void StopHost()
        {
            if (NetworkServer.active && NetworkClient.active)
            {
                OnStopHost();
            }
            StopClient();
            StopServer();
        }

        /// <summary>Starts the server alone (no own client).</summary>
        public void StartServer()
        {
            if (NetworkServer.active)
            {
                return;
            }
            s_singleton = this;
            NetworkServer.active = true;
            OnStartServer();
            // Scene objects, also those the scene keeps disabled until the server starts (not prefabs under an inactive holder).
            foreach (NetworkIdentity id in FindObjectsOfType<NetworkIdentity>(true).Where(i => i.netId == 0 && (i.gameObject.activeInHierarchy
                || !i.gameObject.activeSelf && (i.transform.parent == null || i.transform.parent.gameObject.activeInHierarchy))).ToArray())
            {
                id.m_disabledInScene = !id.gameObject.activeSelf;
                id.m_sceneObject = true;
                NetworkServer.Spawn(id.gameObject);
            }
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToArray())
            {
                OnServerDisconnect(conn);
            }
            OnStopServer();
            NetworkServer.Shutdown();
        }

        /// <summary>There is no remote server in the stand-in: only the host's own client exists (StartHost).</summary>
        public void StartClient()
        {
            Debug.LogWarning("StartClient: the Mirror stand-in has no transport to reach " + networkAddress + "; use StartHost.");
        }

        /// <summary>Stops the host's own client: its objects stop, OnStopClient and OnClientDisconnect are called.</summary>
        public void StopClient()
        {
            if (!NetworkClient.active)
            {
                return;
            }
            OnStopClient();
            foreach (NetworkIdentity id in NetworkClient.spawned.Values.ToArray())
            {
                HostMode.StopOnClient(id);
            }
            OnClientDisconnect();
            NetworkClient.ResetState();
            NetworkConnectionToClient local = NetworkServer.localConnection;
            if (local != null)
            {
                NetworkServer.connections.Remove(0);
                NetworkServer.localConnection = null;
                OnServerDisconnect(local);
            }
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }

        public virtual void OnStartHost()
        {
        }

        public virtual void OnStopHost()
        {
        }

        /// <summary>A client connected to the server.</summary>
        public virtual void OnServerConnect(NetworkConnectionToClient conn)
        {
        }

        /// <summary>A client left: by default its player object is destroyed.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnectionToClient conn)
        {
        }

        /// <summary>A client asks for its player: by default playerPrefab is cloned and added for the connection.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("OnServerAddPlayer: the NetworkManager has no playerPrefab.");
                return;
            }
            GameObject player = Instantiate(playerPrefab);
            player.name = playerPrefab.name + " [connId=" + conn.connectionId + "]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        /// <summary>The host's own client connected: by default it gets ready and asks for its player.</summary>
        public virtual void OnClientConnect()
        {
            NetworkClient.Ready();
            if (autoCreatePlayer)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnClientDisconnect()
        {
        }
    }
}
