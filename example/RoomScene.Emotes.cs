using Miveno;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's emotes and player animation: the player prefab's animation layers and locomotion
    /// blend tree, its layer for the hover outline, the emote panel the HUD opens and the emote
    /// wheel on its hotkey.
    /// </summary>
    public partial class RoomScene
    {
        /// <summary>The tag manager's user layer of the players (the outline's ray mask).</summary>
        public const int PlayerLayer = 9;

        public EmoteWheelController EmoteWheel;

        private static readonly (EAnimationID id, string label)[] Emotes =
        {
            (EAnimationID.Wave, "Winken"), (EAnimationID.Clap, "Klatschen"), (EAnimationID.Cheer, "Jubeln"),
            (EAnimationID.ThumbsUp, "Daumen hoch"), (EAnimationID.RaiseHand, "Melden"), (EAnimationID.Nod, "Nicken"),
            (EAnimationID.ShakeHead, "Kopfschütteln"), (EAnimationID.Dance, "Tanzen")
        };

        void BuildEmotes()
        {
            var animator = PlayerPrefab.GetComponent<MivenoNetworkAnimator>();
            animator.AnimationLayerMasks[EAnimationLayers.FullBody] = new AvatarMask { name = "FullBodyMask" };
            animator.AnimationLayerMasks[EAnimationLayers.UpperBody] = new AvatarMask { name = "UpperBodyMask" };
            Set(animator, "LocomotionBlendTree", Resources.Load<BlendTreeObject>("LocomotionBlendTree"));

            LayerMask.SetLayerName(PlayerLayer, "Player");
            PlayerPrefab.layer = PlayerLayer;
            var outline = Thing("PlayerOutline", Root.transform, Vector3.zero).AddComponent<PlayerOutlineController>();
            Set(outline, "objectLayerMask", (LayerMask)LayerMask.GetMask("Player"));

            var panel = Add<EmotePanelController>("EmotePanel", Canvas);
            Text("Title", panel.transform, "Emotes");
            Set(panel, "closeButton", Button("EmotePanelCloseButton", panel.transform, "Schließen"));
            EmotePanelWindow = panel;

            EmoteWheel = Add<EmoteWheelController>("EmoteWheel", Canvas);
            Set(EmoteWheel, "emoteWheelKeycode", KeyCode.G);
            Set(EmoteWheel, "closeButton", Button("EmoteWheelCloseButton", EmoteWheel.transform, "Schließen"));

            foreach (var (id, label) in Emotes)
            {
                EmoteButton<EmoteWPanelButton>("Emote" + id, panel.transform, id, label);
                EmoteButton<EmoteWheelButton>("WheelEmote" + id, EmoteWheel.transform, id, label);
            }
        }

        /// <summary>An emote's button: its image, label, tints and animation.</summary>
        static void EmoteButton<T>(string name, Transform parent, EAnimationID id, string label) where T : MonoBehaviour
        {
            var button = Add<T>(name, parent);
            button.gameObject.AddComponent<Image>();
            Text("Text", button.transform, label);
            Set(button, "animationdID", id);
            Set(button, "selectedColor", new Color(0.3f, 0.6f, 1f, 1f));
            Set(button, "deselectedColor", Color.white);
        }
    }
}
