// Stand-in of Mirror's NetworkBehaviour: roles from the object's NetworkIdentity, start/stop callbacks, SyncVar setter.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>Base of networked behaviours; the NetworkIdentity sits on the object or a parent.</summary>
    public abstract partial class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkIdentity m_identity;

        /// <summary>The last seen values of this behaviour's [SyncVar] fields (HostMode compares them after each frame).</summary>
        [NonSerialized] internal object[] m_syncValues;

        /// <summary>Bits of the SyncVars changed through GeneratedSyncVarSetter.</summary>
        [NonSerialized] protected ulong syncVarDirtyBits;

        public NetworkIdentity netIdentity
        {
            get
            {
                if (m_identity == null)
                {
                    m_identity = GetComponentInParent<NetworkIdentity>(true);
                }
                return m_identity;
            }
        }

        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool isOwned => netIdentity != null && netIdentity.isOwned;
        public bool hasAuthority => isOwned;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;
        public NetworkConnection connectionToServer => isOwned ? NetworkClient.connection : null;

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

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStopLocalPlayer()
        {
        }

        /// <summary>What the weaver's SyncVar property setter calls: on a change, sets the field, marks the bit and calls the hook.</summary>
        public void GeneratedSyncVarSetter<T>(T value, ref T field, ulong dirtyBit, Action<T, T> OnChanged)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            T old = field;
            field = value;
            syncVarDirtyBits |= dirtyBit;
            if (OnChanged != null)
            {
                HostMode.Seen(this, OnChanged.Method.Name, value);
                OnChanged(old, value);
            }
        }
    }
}
