using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.Playables;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The player's animation in the room: emotes from the panel and the wheel, locomotion, the hover outline.</summary>
    public class EmoteTests : RoomWorld
    {
        private MivenoNetworkAnimator Animator => Player.GetComponent<MivenoNetworkAnimator>();

        /// <summary>The locomotion blend tree's weights, in the order of LocomotionBlendTree.json's entries.</summary>
        private static float[] BlendWeights(MivenoNetworkAnimator animator)
        {
            var tree = (PlayableBlendTree)typeof(MivenoNetworkAnimator)
                .GetField("LocomotionBlendTreePlayable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(animator);
            Assert.True(tree.Mixer.IsValid());
            return Enumerable.Range(0, tree.Mixer.GetInputCount()).Select(i => tree.Mixer.GetInputWeight(i)).ToArray();
        }

        private static int Strongest(MivenoNetworkAnimator animator)
        {
            float[] weights = BlendWeights(animator);
            return System.Array.IndexOf(weights, weights.Max());
        }

        [Fact]
        public void AnEmoteFromThePanelOrTheWheelPlaysOnTheFullBodyUntilItsClipEnds()
        {
            Do("click EmoteButton");
            Assert.True(Room.EmotePanelWindow.Active);
            Do("click EmoteWave");

            Assert.False(Room.EmotePanelWindow.Active);
            Assert.Equal(EAnimationID.Wave, Animator.NetworkLastFullBodyAnimation);
            Assert.True(Animator.MovementBlocked());
            Vector3 start = Player.transform.position;
            Do("hold W");
            Do("release W");
            Assert.Equal(start, Player.transform.position);

            // The wave's clip lasts 2 s; then the SyncVar is back to None and locomotion plays again.
            Engine.RunFor(1f);
            Assert.Equal(EAnimationID.Wave, Animator.NetworkLastFullBodyAnimation);
            Assert.True(Engine.RunUntil(() => Animator.NetworkLastFullBodyAnimation == EAnimationID.None, 1));
            Assert.False(Animator.MovementBlocked());
            Assert.Equal(1f, BlendWeights(Animator).Sum(), 3);

            // The wheel opens on its hotkey, closes on Escape, and with an emote.
            Do("key G");
            Do("key Escape");
            Assert.False(Room.EmoteWheel.Active);
            Do("key G");
            Do("click WheelEmoteNod");
            Assert.False(Room.EmoteWheel.Active);
            Assert.Equal(EAnimationID.Nod, Animator.NetworkLastFullBodyAnimation);

            // Once destroyed, the panel and the wheel no longer answer the hub's events.
            Object.Destroy(Room.EmotePanelWindow.gameObject);
            Object.Destroy(Room.EmoteWheel.gameObject);
            Engine.Step();
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIWindow, null);
        }

        [Fact]
        public void TheRemoteCopyOfAPlayerPlaysTheEmoteItsClientSends()
        {
            NetworkConnectionToClient peer = Peer("anna");
            var anna = peer.identity.GetComponent<MivenoNetworkAnimator>();
            Engine.RunFor(0.1f);

            // The value anna's client writes reaches the host's copy, whose hook plays the clip (2.5 s).
            anna.NetworkLastFullBodyAnimation = EAnimationID.Clap;
            Assert.True(anna.MovementBlocked());
            Assert.False(Animator.MovementBlocked());
            Assert.True(Engine.RunUntil(() => !anna.MovementBlocked(), 3));
            // Only the owner's client puts the SyncVar back to None.
            Assert.Equal(EAnimationID.Clap, anna.NetworkLastFullBodyAnimation);

            // When anna leaves, the graph of her copy goes with it.
            var graph = (PlayableGraph)typeof(MivenoNetworkAnimator).GetField("playableGraph", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(anna);
            Assert.True(graph.IsValid());
            MirrorPeers.Disconnect(peer);
            Engine.Step();
            Assert.False(graph.IsValid());
        }

        [Fact]
        public void LocomotionBlendsIdleWalkRunAndTheSeatedPose()
        {
            const int idle = 0, walk = 1, run = 2, sit = 6;
            // Shift held while entering the room again leaves no running behind once released.
            Do("click MenuButton");
            Do("click QuitButton");
            Do("hold LeftShift");
            Join();
            Do("release LeftShift");
            Assert.Equal(idle, Strongest(Animator));
            Do("hold W");
            Engine.RunFor(1f);
            Assert.Equal(walk, Strongest(Animator));
            Do("hold LeftShift");
            Engine.RunFor(1f);
            Assert.Equal(run, Strongest(Animator));
            Do("release LeftShift");
            Do("release W");
            Engine.RunFor(1f);
            Assert.Equal(idle, Strongest(Animator));

            // W released while the chat is open leaves no walking behind that would stand the player up again.
            Do("hold W");
            Do("key Return");
            Do("release W");
            Do("key Return");

            Do("hover Chair2");
            Do("click Chair2");
            Assert.True(Engine.RunUntil(() => Animator.issitting, 6));
            Engine.RunFor(1f);
            Assert.Equal(sit, Strongest(Animator));
        }

        [Fact]
        public void HoveringAnotherPlayerOutlinesItAndShowsItsName()
        {
            GameObject anna = Peer("anna").identity.gameObject;
            var tag = anna.GetComponent<PlayerComponent>().usernameText.transform.parent;
            Do("hover " + Player.name);
            Assert.Null(Player.GetComponent<Outline>());

            Do("hover none");
            Do("hover " + anna.name);
            var outline = anna.GetComponent<Outline>();
            Assert.Equal((Outline.Mode.OutlineVisible, new Color(0, 1, 0.85f, 1), 3f), (outline.OutlineMode, outline.OutlineColor, outline.OutlineWidth));
            Assert.Equal(1f, tag.GetComponent<CanvasGroup>().alpha);
            // Above the model's top (1.8 m), at the player's x and z.
            Assert.Equal(new Vector3(0, 2.1f, 0), tag.position);

            Do("hover none");
            Assert.Null(anna.GetComponent<Outline>());
            Assert.Equal(0f, tag.GetComponent<CanvasGroup>().alpha);
        }
    }
}
