// Stand-in of Mirror's NetworkIdentity: the net id and roles of a networked object (host mode).
using System;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    /// <summary>Marks a networked object; NetworkServer.Spawn (or StartHost, for scene objects) gives it a net id.</summary>
    public partial class NetworkIdentity : MonoBehaviour
    {
        /// <summary>0 until spawned.</summary>
        [field: NonSerialized]
        public uint netId { get; internal set; }

        /// <summary>A scene object disabled until the server spawned it; it is disabled again when the server stops.</summary>
        [NonSerialized] internal bool m_disabledInScene;

        /// <summary>An object of the scene (spawned when the server started): reset, not destroyed, when the server stops.</summary>
        [NonSerialized] internal bool m_sceneObject;

        /// <summary>The owner's connection on the server (null for scene objects).</summary>
        [field: NonSerialized]
        public NetworkConnectionToClient connectionToClient { get; internal set; }

        public bool isServer => netId != 0 && NetworkServer.active && NetworkServer.spawned.ContainsKey(netId);
        public bool isClient => netId != 0 && NetworkClient.active && NetworkClient.spawned.ContainsKey(netId);
        /// <summary>True for the host's own player from AddPlayerForConnection on; as in Mirror it stays set while the
        /// object is stopped and destroyed (its OnDestroy still sees it), and is cleared by UnSpawn.</summary>
        [field: NonSerialized]
        public bool isLocalPlayer { get; internal set; }

        /// <summary>True when the host's own client owns this object.</summary>
        public bool isOwned => netId != 0 && connectionToClient != null && connectionToClient == NetworkServer.localConnection;

        /// <summary>The behaviours this identity drives: its own and its children's, up to a nested identity.</summary>
        public NetworkBehaviour[] NetworkBehaviours => GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.netIdentity == this).ToArray();

        private void OnDestroy()
        {
            if (netId != 0)
            {
                HostMode.Unspawn(this);
            }
        }
    }
}
