/*
 * Keeps a list, written only on the server, of the network IDs of objects whose colliders are
 * inside this trigger, and reports that list to listeners. Trigger enter and exit add and remove
 * IDs. The synced list's change callback and one call in Start both invoke OnAudienceChanged with
 * a fresh copy of the list. The zone registers itself with EventHub on enable and unregisters on
 * disable.
 */
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//Contained in special HardWare-"rooms"; tracks the network IDs of the peers inside the zone's trigger.
public class AudioZone : NetworkBehaviour
{
    public SyncList<short> zonePeerIDs = new SyncList<short>();

    public Action<AudioZone, List<short>> OnAudienceChanged;

    private void Awake()
    {
        // Hooked in Awake, so the handler is in place before Start sends its first report.
        zonePeerIDs.Callback += OnZonePeerIDsChanged;
    }

    private void Start()
    {
        OnAudienceChanged?.Invoke(this, zonePeerIDs.ToList());
    }

    private void OnEnable()
    {
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.RegisterAudioZone, this);
    }

    private void OnDisable()
    {
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.UnregisterAudioZone, this);
    }

    /// <summary>
    /// Returns the current peerIDs present in the zone.
    /// </summary>
    public List<short> GetCurrentAudience()
    {
        return zonePeerIDs.ToList();
    }

    private void OnZonePeerIDsChanged(SyncList<short>.Operation op, int itemIndex, short oldItem, short newItem) {
        OnAudienceChanged?.Invoke(this, zonePeerIDs.ToList());
    }
    
    #region Server

    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        AddPeerToAudioZone(other);
    }

    [ServerCallback]
    private void OnTriggerExit(Collider other)
    {
        RemovePeerFromAudioZone(other);
    }

    [Server]
    private void AddPeerToAudioZone(Collider other)
    {
        NetworkIdentity networkIdentity = other.gameObject.GetComponent<NetworkIdentity>();
        // A collider without a NetworkIdentity on its own GameObject is ignored; a parent's
        // identity is not looked up.
        if (networkIdentity)
        {
            short id = (short)networkIdentity.netId;
            // Duplicates are kept: an object that enters twice is listed twice until it leaves
            // twice.
            zonePeerIDs.Add(id);
        }
    }

    [Server]
    private void RemovePeerFromAudioZone(Collider other)
    {
        NetworkIdentity networkIdentity = other.gameObject.GetComponent<NetworkIdentity>();
        if (networkIdentity)
        {
            short id = (short)networkIdentity.netId;
            zonePeerIDs.Remove(id);
        }
    }

    #endregion
}
