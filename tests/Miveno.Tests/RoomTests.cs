/*
 * Covers joining the room and acting in it. RoomJoinTests starts outside the room so it can watch
 * the join itself or change the profile first. RoomTests starts already in the room with the local
 * player spawned. Both drive the client through console commands and check scene objects, network
 * events, the HUD and the messages a second peer receives.
 */
using System.Collections.Generic;
using System.Linq;
using _Miveno.Scripts;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using _Miveno.Scripts.UniNet;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>Entering the room from the main menu.</summary>
    public class RoomJoinTests : RoomWorld
    {
        /// <summary>
        /// Passing join false leaves the client in the main menu. Each test calls Join only after
        /// subscribing to events or setting the profile.
        /// </summary>
        public RoomJoinTests() : base(join: false)
        {
        }

        /// <summary>
        /// The HUD row whose buttons and width depend on the user's rights.
        /// </summary>
        private Transform HudRow => Room.Hud.transform.Find("PlayerInteractionButtons");

        [Fact]
        public void StartingSpawnsTheLocalPlayerAndShowsTheHudByRights()
        {
            var events = new List<NetworkEventArgs>();
            object spawned = null;
            // Subscribing before Join captures the events from the very start of the host.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.NetworkEvent, e => events.Add((NetworkEventArgs)e));
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, p => spawned = p);

            Join();

            var player = Player.GetComponent<PlayerComponent>();
            Assert.Same(player, spawned);
            Assert.True(player.isLocalPlayer);
            Assert.Equal(("lehrer", "ROLE_PROFESSOR"), (player.username, player.role));
            Assert.NotNull(Camera.main);
            // The host starts the server, then the client, the client connects, and last the
            // server adds the player.
            Assert.Equal(new[] { NetworkEventType.OnStartServer, NetworkEventType.OnStartClient, NetworkEventType.OnClientConnect, NetworkEventType.OnServerAddPlayer },
                events.Select(e => e.networkEventType));
            // The last event's playerID is the player's netId cast to short.
            Assert.Equal((short)player.netId, events.Last().playerID);

            Assert.True(HudRow.Find("AnnouncementButton").gameObject.activeSelf);
            // With the announcement button shown the row is 480 wide, against 405 without it in
            // the student test.
            Assert.Equal(480, ((RectTransform)HudRow).sizeDelta.x);
            // isFirstTimeUser stays as the login left it here, so the welcome window opens.
            Assert.True(Room.FirstLoginWindow.Active);
            // Inside the room the menu's QuitButton reads "Raum verlassen" instead of "Beenden".
            Assert.Equal("Raum verlassen", Scene.MainMenu.transform.Find("QuitButton").GetComponentInChildren<TMP_Text>().text);
        }

        [Fact]
        public void AStudentSeesNoAnnouncementButtonAndAReturningUserNoWelcome()
        {
            MainManager.Instance.UserProfileSettings.role = "ROLE_USER";
            // Both values are set before Join because the HUD and the welcome window are chosen at
            // join time.
            MainManager.Instance.isFirstTimeUser = false;

            Join();

            Assert.False(HudRow.Find("AnnouncementButton").gameObject.activeSelf);
            Assert.True(HudRow.Find("MicrophoneButton").gameObject.activeSelf);
            Assert.Equal(405, ((RectTransform)HudRow).sizeDelta.x);
            Assert.False(Room.FirstLoginWindow.Active);
        }
    }

    /// <summary>In the room: leaving, walking, sitting, the chat and the hotkeys.</summary>
    public class RoomTests : RoomWorld
    {
        private Vector3 Position => Player.transform.position;

        [Fact]
        public void LeavingReturnsToTheMenuAndDisconnectingToTheLogin()
        {
            var events = new List<NetworkEventType>();
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.NetworkEvent, e => events.Add(((NetworkEventArgs)e).networkEventType));
            AssetLibraryTests.Open("RaumdesignObjekteButton");
            // A table is placed so the re-entry check below can prove the room was not restored.
            AssetLibraryTests.Place("Tisch", "2 0 1");
            Do("click AssetLibraryButton");
            Do("click MenuButton");
            Assert.True(Scene.MainMenu.Active);

            Do("click QuitButton");

            Assert.Empty(Object.FindObjectsOfType<PlayerComponent>());
            // Leaving tears down in reverse: client disconnect, server disconnect, then server
            // stop.
            Assert.Equal(new[] { NetworkEventType.OnClientDisconnect, NetworkEventType.OnServerDisconnect, NetworkEventType.OnStopServer }, events);
            Assert.False(Room.Hud.Active);
            Assert.Null(Camera.main);
            Assert.True(Scene.MainMenu.transform.Find("StartGameButton").gameObject.activeSelf);
            Assert.Equal("Beenden", Scene.MainMenu.transform.Find("QuitButton").GetComponentInChildren<TMP_Text>().text);

            // Entered again, the room holds nothing placed on the first visit.
            Join();
            // The new room holds no table placed on the first visit.
            Assert.DoesNotContain(Object.FindObjectsOfType<AssetLibraryObject>(), a => a.name == "Tisch(Clone)");
            Do("click MenuButton");
            // Disconnecting goes past the menu back to login and stops the server entirely.
            Do("click DisconnectButton");
            Assert.True(Scene.LoginPanel.Active);
            Assert.False(NetworkServer.active);
            Assert.Null(Player);
        }

        [Fact]
        public void WalkingFollowsTheCameraAndStopsWhileAPanelIsOpen()
        {
            Vector3 start = Position;
            Do("hold W");
            Engine.RunFor(1f);
            Do("release W");
            // Held for 1, W moves the player more than 2 along z.
            Assert.True(Position.z > start.z + 2f, "walked to " + Position);
            // The height stays at 0 to three decimals.
            Assert.Equal(0f, Position.y, 3);

            // Looking right with the right button held turns the way the player walks.
            Do("hold Mouse1");
            // With the right button held, a mouse move of 100 to the right turns the camera, so W
            // then walks along +x.
            Do("mouse 100 0");
            Do("release Mouse1");
            start = Position;
            Do("hold W");
            Engine.RunFor(1f);
            Do("release W");
            Assert.True(Position.x > start.x + 0.5f, "walked to " + Position);

            Do("scroll 1");
            // Scrolling moves the camera rig's target so its z rises above -4.
            Assert.True(SimplePlayerMovement.Instance.CameraRig.camTargetPos.z > -4f);

            Do("click MenuButton");
            start = Position;
            Do("hold W");
            Engine.RunFor(0.5f);
            Do("release W");
            // With the menu panel open, W leaves the position exactly unchanged.
            Assert.Equal(start, Position);
        }

        [Fact]
        public void ClickingAChairWalksThereAndSitsUntilTheUserWalksOn()
        {
            var animator = Player.GetComponent<MivenoNetworkAnimator>();
            var sitOnChair = Player.GetComponent<SitOnChair>();
            Do("hover Chair2");
            Assert.Contains("MouseTooltip", ConsolePlayer.Show());
            Do("click Chair2");
            Assert.True(sitOnChair.chairClicked);
            // Chair2 is the second chair in Room.Chairs, index 1.
            Assert.Same(Room.Chairs[1], sitOnChair.clickedChair);
            // Walking cancels the approach.
            Do("hold S");
            Do("release S");
            // Any walking input clears the pending approach, so the player never reaches the
            // chair.
            Assert.False(sitOnChair.chairClicked);

            Do("click Chair2");
            Assert.True(Engine.RunUntil(() => animator.issitting, 6));
            // Once seated, the player stands exactly on the chair's SitPosition child and takes
            // the chair's rotation.
            Assert.Equal(Room.Chairs[1].transform.Find("SitPosition").position, Position);
            Assert.Equal(Room.Chairs[1].transform.rotation, Player.transform.rotation);
            Assert.False(sitOnChair.chairClicked);

            Do("hold W");
            Do("release W");
            // Walking input stands the player up.
            Assert.False(animator.issitting);
        }

        [Fact]
        public void ChatLinesTravelBetweenTheUserAndAnotherClient()
        {
            NetworkConnectionToClient peer = Peer("anna");
            Assert.Equal("anna", peer.identity.GetComponent<PlayerComponent>().username);
            TMP_Text chat = Room.TextChat.transform.Find("ChatContainer/ChatText").GetComponent<TMP_Text>();

            MirrorPeers.Send(peer, new TextChatMessage { text = "Hallo <b>alle</b>, siehe www.miveno.test" });
            // The '<' of a tag is wrapped in noparse, so the rich-text tag shows literally instead
            // of making the text bold.
            Assert.Contains("anna: Hallo <noparse><</noparse>b>alle", chat.text);
            // The web address is wrapped in a link tag so it becomes clickable in the chat.
            Assert.Contains("<link=\"www.miveno.test\">", chat.text);

            // Enter opens the field; walking is blocked while typing.
            Do("key Enter");
            Vector3 start = Position;
            Do("hold W");
            Do("release W");
            // While the chat field is open, walking keys leave the position unchanged.
            Assert.Equal(start, Position);
            Do("type ChatInput Guten Morgen");
            Do("key Enter");

            // The server relays the line to the other client under the local username, and it also
            // appears at the end of the local chat.
            Assert.Contains(MirrorPeers.Received(peer).OfType<TextChatMessage>(), m => m.username == "lehrer" && m.text == "Guten Morgen");
            Assert.EndsWith("lehrer: Guten Morgen", chat.text);
        }

        [Fact]
        public void EscapeClosesTheTutorialUnlessHotkeysAreBlocked()
        {
            Button tutorialButton = Room.Hud.transform.Find("PlayerInteractionButtons/TutorialButton").GetComponent<Button>();
            Do("click TutorialButton");
            Assert.True(Room.Tutorial.Active);
            Assert.Equal(GameState.Instructions, GameStateManager.Instance.CurrentState);
            // While the tutorial is open, the button loses its white normal colour.
            Assert.NotEqual(Color.white, tutorialButton.colors.normalColor);

            HotkeyController.Instance.BlockHotkeys(true);
            // With hotkeys blocked, Escape is ignored and the tutorial stays open.
            Do("key Escape");
            Assert.True(Room.Tutorial.Active);

            HotkeyController.Instance.BlockHotkeys(false);
            Do("key Escape");
            Assert.False(Room.Tutorial.Active);
            // Closing by Escape returns the state to Normal and restores the button's white
            // colour.
            Assert.Equal(GameState.Normal, GameStateManager.Instance.CurrentState);
            Assert.Equal(Color.white, tutorialButton.colors.normalColor);
        }
    }
}
