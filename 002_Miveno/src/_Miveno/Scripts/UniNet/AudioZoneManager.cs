/*
 * Keeps the local client's voice chat mutes in step with the audio zones that peers stand in. It
 * maps each registered zone to the latest audience list of peer IDs it reported. After every
 * registration, removal, audience change or announcement change, it recomputes the mute state of
 * all connected peers from that map. Zone and announcement events are only listened to between the
 * local player's spawn and destroy events, because the recomputation reads the local player's
 * netId.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;


namespace _Miveno.Scripts.UniNet
{
    public class AudioZoneManager : MonoBehaviour
    {
        public static AudioZoneManager Instance;
        /// <summary>
        /// Maps each zone to the peer IDs it last reported; during the mute pass, a peer found in
        /// no zone counts as being in a null zone.
        /// </summary>
        private Dictionary<AudioZone, List<short>> audioZoneAudienceList = new Dictionary<AudioZone, List<short>>();

        private void Awake()
        {
            Instance = this;
            // Only spawn and destroy are subscribed here; the zone and announcement subscriptions
            // are added and removed in their handlers, so a respawn re-adds what the previous
            // destroy removed.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerDestroyed);
        }

        private void OnLocalPlayerSpawned(object obj)
        {
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.RegisterAudioZone, RegisterAudioZone);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.UnregisterAudioZone, UnregisterAudioZone);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.AnnouncementStateChanged, OnAnnouncementStateChanged);

            // The room's zones were enabled (and dispatched their registration) before the local
            // player existed, so they are registered now.
            foreach (AudioZone zone in FindObjectsOfType<AudioZone>())
                RegisterAudioZone(zone);
        }

        private void OnLocalPlayerDestroyed(object obj)
        {
            // The map is not cleared here; zones already in it stay, and on the next spawn the
            // ContainsKey check in RegisterAudioZone keeps them from being added or hooked twice.
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.RegisterAudioZone, RegisterAudioZone);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.UnregisterAudioZone, UnregisterAudioZone);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.AnnouncementStateChanged, OnAnnouncementStateChanged);
        }

        private void OnAnnouncementStateChanged(object obj)
        {
            Debug.Log("OnAnnouncementStateChanged called with announcementstatus: " + (bool)obj);
            // The bool payload is only logged; the mute pass is driven by the negated SpatialAudio
            // flag, so with spatial audio off every other peer is unmuted. The netId is narrowed
            // to short to compare with the short peer IDs.
            UpdateMuteStatusForAudiences(audioZoneAudienceList, !VoiceChatManager.Instance.SpatialAudio, (short)NetworkClient.localPlayer.netId, VoiceChatManager.Instance.PeerIDs);
            Debug.Log("OnAnnouncementStateChanged Send with VoiceChatManager Instance SpatialAudio: " + VoiceChatManager.Instance.SpatialAudio);
        }

        void RegisterAudioZone(object obj)
        {
            var audioZone = (AudioZone)obj;
            // A zone already in the map is skipped, so a zone found both by the spawn-time search
            // and by its own register event is hooked to OnAudienceChanged only once.
            if (!audioZoneAudienceList.ContainsKey(audioZone))
            {
                audioZone.OnAudienceChanged += OnAudioZoneAudienceChanged;
                // Seeds the entry with the zone's current audience so mutes are correct before its
                // first change notification.
                audioZoneAudienceList.Add(audioZone, audioZone.GetCurrentAudience());
                UpdateMuteStatusForAudiences(audioZoneAudienceList, !VoiceChatManager.Instance.SpatialAudio, (short)NetworkClient.localPlayer.netId, VoiceChatManager.Instance.PeerIDs);
                Debug.Log("RegisterAudioZone called!");
            }
        }

        void UnregisterAudioZone(object obj)
        {
            var audioZone = (AudioZone)obj;
            if (audioZoneAudienceList.ContainsKey(audioZone))
            {
                audioZone.OnAudienceChanged -= OnAudioZoneAudienceChanged;
                // Removing the entry moves its peers into the no-zone group for the following
                // pass, so they stay unmuted only for a local player who is also in no zone.
                audioZoneAudienceList.Remove(audioZone);
                UpdateMuteStatusForAudiences(audioZoneAudienceList, !VoiceChatManager.Instance.SpatialAudio, (short)NetworkClient.localPlayer.netId, VoiceChatManager.Instance.PeerIDs);
                Debug.Log("UnregisterAudioZone called!");
            }
        }


        private void OnAudioZoneAudienceChanged(AudioZone audioZone, List<short> audience)
        {
            // Insert or replace: the list the zone passes replaces the stored one, so the map
            // always holds the latest list the zone sent.
            if (!audioZoneAudienceList.ContainsKey(audioZone))
                audioZoneAudienceList.Add(audioZone, audience);
            else
                audioZoneAudienceList[audioZone] = audience;
            
            UpdateMuteStatusForAudiences(audioZoneAudienceList, !VoiceChatManager.Instance.SpatialAudio, (short)NetworkClient.localPlayer.netId, VoiceChatManager.Instance.PeerIDs);
            Debug.Log("OnAudioZoneAudienceChanged called!");
        }

        /// <summary>
        /// When announcementState is true, every other peer is unmuted; otherwise a peer is unmuted
        /// exactly when its zone equals the local player's zone, null included. Example: local 3 in
        /// zone A, peer 5 in A, peer 8 in B and peer 9 in no zone gives 5 unmuted and 8 and 9
        /// muted, while two zoneless players hear each other.
        /// </summary>
        private void UpdateMuteStatusForAudiences(Dictionary<AudioZone, List<short>> audience, bool announcementState, short localPeerId, List<short> connectedPeerIds)
        {
            // Helper method to retrieve the AudioZone for a given peerID
            AudioZone GetAudioZoneByPeerID(Dictionary<AudioZone, List<short>> dictionary, short peerID)
            {
                // Returns the first zone found while enumerating the keys whose list contains the
                // peer, so a peer listed by two zones is matched to whichever is enumerated first.
                foreach (AudioZone zone in dictionary.Keys)
                {
                    if (dictionary.TryGetValue(zone, out List<short> peerList) && peerList.Contains(peerID))
                    {
                        return zone;
                    }
                }

                return null; // Return null if peerID is not found in any AudioZone
            }
            Debug.Log("UpdateMuteStatusForAudiences called with announcementstate: " + announcementState);
            // Check if there is an Announcement in Meetingroom going on
            if (announcementState == true)
            {
                // We unmute everyone since we are listening to a announcement now!
                foreach (var peerID in connectedPeerIds)
                {
                    // The local peer is skipped in both branches; its own mute status is never set
                    // here.
                    if (peerID != localPeerId)
                        VoiceChatManager.Instance.SetOwnMuteStatusForID(peerID, false);
                }

                Debug.Log("Unmuted All!");
            }
            else // If no announcement is going on
            {
                // Firstly we retrieve the AudioZone of the localPeerID and store it in localAudienceZone
                var localAudienceZone = GetAudioZoneByPeerID(audience, localPeerId);

// Loop through each peerID in connectedPeerIds that isn't the localPeerId
                foreach (var peerID in connectedPeerIds)
                {
                    if (peerID != localPeerId)
                    {
                        // Retrieve the AudioZone of the peerID in the connectedPeerIds List
                        var currentPeerAudienceZone = GetAudioZoneByPeerID(audience, peerID);

                        // Compare both zones. If they are the same, we unmute the peerID!
                        if (localAudienceZone == currentPeerAudienceZone)
                        {
                            VoiceChatManager.Instance.SetOwnMuteStatusForID(peerID, false);
                            Debug.Log("Unmuted " + peerID + " because " + localPeerId + " is in the same audiozone!");
                        }
                        else // If they arent the same, we mute them!
                        {
                            VoiceChatManager.Instance.SetOwnMuteStatusForID(peerID, true);
                            Debug.Log("Muted " + peerID + " because " + localPeerId + " is not in the same audiozone!");
                        }
                    }
                }
            }
        }
    }

    
}
