using _Miveno.Scripts.UniNet;
using Mirror;
using UnityEngine;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>The room's voice chat: its managers, a group room whose voices stay inside it, the HUD's voice icons.</summary>
    public partial class RoomScene
    {
        public VoiceChatManager VoiceChat;
        public AudioZone GroupRoom;

        /// <summary>
        /// The voice chat and the audio zones' manager beside the network manager; the group room, a
        /// networked trigger zone beside the classroom; blank icons for the microphone and the
        /// announcement, named after what they show.
        /// </summary>
        void BuildVoiceChat()
        {
            GameObject managers = NetworkManager.gameObject;
            VoiceChat = managers.AddComponent<VoiceChatManager>();
            managers.AddComponent<AudioZoneManager>();

            GameObject zone = Thing("GroupRoom", Root.transform, new Vector3(8, 0, 0));
            zone.AddComponent<NetworkIdentity>();
            var box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0, 1, 0);
            box.size = new Vector3(4, 2, 4);
            GroupRoom = zone.AddComponent<AudioZone>();

            Set(Hud, "mutedMicrophoneSprite", Icon("Mikrofon aus"));
            Set(Hud, "unmutedMicrophoneSprite", Icon("Mikrofon an"));
            Set(Hud, "announcementEnabledSprite", Icon("Durchsage an"));
            Set(Hud, "announcementDisabledSprite", Icon("Durchsage aus"));
        }

        static Sprite Icon(string name)
        {
            Sprite icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            icon.name = name;
            return icon;
        }
    }
}
