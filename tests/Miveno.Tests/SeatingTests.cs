/*
 * Tests the seating planners, the rounded wall's menu and the room's furnishings through console
 * commands. SeatingTests joins as the professor and counts placed chairs and tables through
 * Placed. The new planner replaces the room's opening layout and spawns each object on the server.
 * The old planner opens with a live camera and is closed by Done or by opening the menu.
 * RoomFurnishingTests starts outside the room, so a test can change the role or the scene before
 * Join. It then checks the podium's buttons and the area that blocks them, the door sensor and the
 * poster's scale.
 */
using System.Linq;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The seating planners and the rounded wall's menu, joined as the professor.</summary>
    public class SeatingTests : RoomWorld
    {
        /// <summary>
        /// Only instances placed in the room count. FindObjectsOfType skips destroyed objects, so
        /// replaced layouts drop out of the count.
        /// </summary>
        private static AssetLibraryObject[] Placed(string asset) =>
            Object.FindObjectsOfType<AssetLibraryObject>().Where(a => a.isPlaced && a.name == asset + "(Clone)").ToArray();

        [Fact]
        public void APlannedUFormOfSevenWithTablesIsSpawnedForEveryoneRebuiltAndDeleted()
        {
            // The room opened with a U of chairs; the host builds a chosen form at once, with tables.
            AssetLibraryObject[] opening = Placed("Stuhl");
            // The room opens with five chairs and no tables.
            Assert.Equal((5, 0), (opening.Length, Placed("Tisch").Length));

            Do("click PlannerBoard");
            Assert.True(UIRoomScenarioController.Instance.Active);
            // Opening the planner board sets the Sitzplaner state, which Done later returns to
            // Normal.
            Assert.Equal(GameState.Sitzplaner, GameStateManager.Instance.CurrentState);
            Do("click Reihe");
            // a == null uses Unity's equality for destroyed objects, so this holds only once each
            // opening chair was destroyed.
            Assert.All(opening, a => Assert.True(a == null));
            Assert.Equal((5, 5), (Placed("Stuhl").Length, Placed("Tisch").Length));
            // Building the layout leaves no stray object with the default name "New Game Object"
            // behind.
            Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "New Game Object");
            Do("click UForm");
            Do("type SeatCount 7");
            Do("click CreateButton");
            AssetLibraryObject[] layout = Placed("Stuhl").Concat(Placed("Tisch")).ToArray();
            Assert.Equal((7, 7), (Placed("Stuhl").Length, Placed("Tisch").Length));
            // Every layout object is in NetworkServer.spawned, so it exists for every client, not
            // just locally.
            Assert.All(layout, a => Assert.True(NetworkServer.spawned.ContainsKey(a.netId)));

            Do("click CreateButton");
            Assert.All(layout, a => Assert.True(a == null));
            // Creating again destroys the previous seven chairs and seven tables and builds a
            // fresh fourteen.
            Assert.Equal(14, Placed("Stuhl").Length + Placed("Tisch").Length);

            Do("click DeleteButton");
            Assert.Empty(Placed("Stuhl").Concat(Placed("Tisch")));
            Do("click DoneButton");
            Assert.False(UIRoomScenarioController.Instance.Active);
            Assert.Equal(GameState.Normal, GameStateManager.Instance.CurrentState);
        }

        [Fact]
        public void TheOldPlannerBuildsACircleOfAtMostTenChairsAndCloses()
        {
            Do("click SeatingPlanBoard");
            // The old planner shows the seating layout's live camera while it is open.
            Assert.True(Room.Root.transform.Find("SeatingLayout/LiveCamera").gameObject.activeSelf);
            Do("click OForm");
            Do("click WithTables");
            Do("type SeatCount 12");
            Do("click CreateButton");
            // Twelve seats were asked for but the circle holds at most ten chairs.
            Assert.Equal((10, 0), (Placed("Stuhl").Length, Placed("Tisch").Length));

            Do("click DoneButton");
            Assert.False(Room.Root.transform.Find("SeatingLayout/LiveCamera").gameObject.activeSelf);
            Assert.Equal(GameState.Normal, GameStateManager.Instance.CurrentState);

            // Opening the menu closes it too, and leaves the state that lets the boards be clicked.
            Do("click SeatingPlanBoard");
            Do("click MenuButton");
            Assert.False(Room.Root.transform.Find("SeatingLayout/LiveCamera").gameObject.activeSelf);
            // Opening the menu closes the planner and leaves the Normal state, in which the boards
            // can be clicked again.
            Assert.Equal(GameState.Normal, GameStateManager.Instance.CurrentState);

            // A board that was switched off no longer hears a panel open; its form closes by its own buttons.
            Do("click CloseMenuButton");
            Do("click SeatingPlanBoard");
            // The board is switched off while its form is open. It then ignores the menu opening,
            // and the live camera stays on.
            Room.Root.transform.Find("SeatingLayout/SeatingPlanBoard").gameObject.SetActive(false);
            Do("click MenuButton");
            Assert.True(Room.Root.transform.Find("SeatingLayout/LiveCamera").gameObject.activeSelf);
        }

        [Fact]
        public void APlacedPlannerMarkerBringsItsBoardWhoseDeleteRemovesIt()
        {
            AssetLibraryTests.Open("RaumdesignObjekteButton");
            AssetLibraryTests.Place("Sitzplaner", "-3 0 -4");
            AssetLibraryObject board = Placed("SitzplanerTafel").Single();
            // The board appears at the marker's x and z, at a fixed height.
            Assert.Equal(new Vector3(-3, 1.698089f, -4), board.transform.position);

            Do("click AssetLibraryButton");
            // The click goes to the board's Tafel child, which opens the planner.
            Do("click SitzplanerTafel(Clone)/Tafel");
            Do("click UForm");
            Do("click CreateButton");
            // Ten includes the five chairs the room opened with. This board's Delete removes only
            // its own five, together with the board.
            Assert.Equal(10, Placed("Stuhl").Length);
            Do("click DeleteButton");
            Assert.Equal(5, Placed("Stuhl").Length);
            Assert.True(board == null);
        }

        [Fact]
        public void AnotherClientsScreenToggleShowsTheScreenAndUpdatesTheMenu()
        {
            // The spawn request is expected to yield exactly one placed RundeWand, found below.
            AssetLibraryManager.Instance.RequestSpawnPrefab(new Vector3(-2, 0, -4), Quaternion.identity, 3);
            Engine.RunFor(0.1f);
            AssetLibraryObject wall = Placed("RundeWand").Single();
            Do("click AssetLibraryButton");
            Do("hover " + wall.name);
            // E on the hovered wall opens its menu while the asset library is open.
            Do("key E");
            Assert.True(EO_RoundedWallUIManager.Instance.Active);
            Button screen = EO_RoundedWallUIManager.Instance.transform.Find("ScreenButton").GetComponent<Button>();
            Assert.Equal("Bildschirm anbringen", screen.GetComponentInChildren<TMPro.TMP_Text>().text);

            // Runs CmdToggleScreen on the wall as the other client. The local menu's label follows
            // the synced change without any local click.
            MirrorPeers.Command(Peer("anna"), wall.netIdentity, "CmdToggleScreen");
            Engine.RunFor(0.1f);
            Assert.True(wall.transform.Find("Screen").gameObject.activeSelf);
            Assert.False(wall.transform.Find("ShortWall").gameObject.activeSelf);
            Assert.Equal("Bildschirm entfernen", screen.GetComponentInChildren<TMPro.TMP_Text>().text);

            // The bar replaces the screen; its side and cushions become switchable.
            Do("click StandButton");
            Assert.False(wall.transform.Find("Screen").gameObject.activeSelf);
            // The stand removes the screen and shows the right bar and the short wall.
            Assert.True(wall.transform.Find("RightBar").gameObject.activeSelf && wall.transform.Find("ShortWall").gameObject.activeSelf);
            // The cushions button becomes usable only once the bar is up.
            Assert.True(EO_RoundedWallUIManager.Instance.transform.Find("CushionsButton").GetComponent<Button>().interactable);

            // The cushions follow the bar to its other side, and go with it when the screen returns.
            Do("click CushionsButton");
            Do("click SideButton");
            Assert.True(wall.transform.Find("CushionsLeft").gameObject.activeSelf);
            Assert.False(wall.transform.Find("CushionsRight").gameObject.activeSelf);
            Do("click ScreenButton");
            // Bringing the screen back hides the cushions along with the bar.
            Assert.False(wall.transform.Find("CushionsLeft").gameObject.activeSelf);
        }
    }

    /// <summary>The room's podium, doors and poster.</summary>
    public class RoomFurnishingTests : RoomWorld
    {
        /// <summary>
        /// The client starts outside the room, so a test can change the role or the scene before
        /// the player spawns.
        /// </summary>
        public RoomFurnishingTests() : base(join: false)
        {
        }

        private Button PodiumButton(string name) => Room.PodiumPanel.transform.Find(name).GetComponent<Button>();

        private static string Label(Component button) => button.GetComponentInChildren<TMPro.TMP_Text>().text;

        [Fact]
        public void ThePodiumButtonRaisesThePodiumUntilSomeoneStandsInItsArea()
        {
            Join();
            Do("click TogglePodiumButton");

            Assert.True(Room.Podium.PodiumActive);
            Assert.True(Room.Podium.transform.Find("Podium").gameObject.activeSelf);
            Assert.False(Room.Podium.transform.Find("InfoBoardLeft").gameObject.activeSelf);
            // While raised, the toggle's label offers to lower the podium, and the second button
            // offers podium and infoboards together.
            Assert.Equal("Podium einfahren", Label(PodiumButton("TogglePodiumButton")));
            Assert.Equal("Podium und Infoboards ausfahren", Label(PodiumButton("TogglePodiumAndBoardButton")));

            // Someone on the podium's area: nothing may move.
            Player.transform.position = Room.Podium.transform.position;
            Engine.RunFor(0.1f);
            // A player standing in the podium's area disables the toggle and shows a status saying
            // that no actions are possible.
            Assert.False(PodiumButton("TogglePodiumButton").enabled);
            Assert.StartsWith("Es sind keine Aktionen möglich.", Room.PodiumPanel.transform.Find("Status").GetComponent<TMPro.TMP_Text>().text);
            Player.transform.position = Vector3.zero;
            // Moving the player back to the origin clears the area, so the combined toggle works
            // again.
            Engine.RunFor(0.1f);
            Do("click TogglePodiumAndBoardButton");
            Assert.True(Room.Podium.BoardsActive && Room.Podium.transform.Find("InfoBoardLeft").gameObject.activeSelf);

            // A part switched off for everyone can be switched on again.
            GameObject stehpult = Room.Podium.transform.Find("Stehpult").gameObject;
            Room.Podium.ToggleGameObjectForAllClients(stehpult);
            Assert.False(stehpult.activeSelf);
            // A second call switches the same part on again, so each call flips its active state.
            Room.Podium.ToggleGameObjectForAllClients(stehpult);
            Assert.True(stehpult.activeSelf);
        }

        [Fact]
        public void ARemovedPanelIsNotSetUpWhenThePlayerSpawns()
        {
            // The label is taken before the panel is destroyed, so it can still be read after
            // Join.
            TMPro.TMP_Text label = PodiumButton("TogglePodiumButton").GetComponentInChildren<TMPro.TMP_Text>();
            Object.Destroy(Room.PodiumPanel.gameObject);
            Engine.RunFor(0.1f);

            Join();
            // The join leaves the label's text empty, showing the spawn skipped setting up the
            // destroyed panel.
            Assert.Equal("", label.text);
        }

        [Fact]
        public void ThePodiumButtonsAreDisabledForAUser()
        {
            MainManager.Instance.UserProfileSettings.role = "ROLE_USER";
            Join();

            // For ROLE_USER the toggle is disabled. A click does not raise the podium and shows a
            // status explaining why.
            Assert.False(PodiumButton("TogglePodiumButton").enabled);
            Do("click TogglePodiumButton");
            Assert.False(Room.Podium.PodiumActive);
            Assert.StartsWith("Sie können das Podium nicht konfigurieren.", Room.PodiumPanel.transform.Find("Status").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void APlayerInTheSensorOpensBothDoorsAndLeavingClosesThem()
        {
            Join();
            Vector3 left = Room.Doors[0].transform.position, right = Room.Doors[1].transform.position;
            Player.transform.position = new Vector3(-8, 0, -6);
            Engine.RunFor(1f);
            // At (-8, 0, -6) the player is in the sensor, and the doors slide 0.8 apart along z in
            // opposite directions.
            Assert.Equal(left + new Vector3(0, 0, -0.8f), Room.Doors[0].transform.position);
            Assert.Equal(right + new Vector3(0, 0, 0.8f), Room.Doors[1].transform.position);

            Player.transform.position = Vector3.zero;
            Engine.RunFor(1f);
            // After the player leaves, both doors return exactly to where they started, within 1.
            Assert.Equal(left, Room.Doors[0].transform.position);
            Assert.Equal(right, Room.Doors[1].transform.position);

            // The side door's animation opens for the player, who hears it.
            Player.transform.position = Room.SideDoorAnimator.transform.position;
            Engine.RunFor(0.1f);
            // Near the side door, its animator's Open flag is set and its AudioSource plays.
            Assert.True(Room.SideDoorAnimator.GetBool("Open"));
            Assert.True(Room.SideDoorAnimator.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void APosterTakesItsPicturesProportions()
        {
            var poster = Room.Root.transform.Find("Poster");
            // The poster's scale of (4, 2, 1) comes from its picture's proportions.
            Assert.Equal(new Vector3(4, 2, 1), poster.localScale);
            // The renderer's material shows the very texture assigned to PosterAutoScaler.
            Assert.Same(poster.GetComponent<PosterAutoScaler>().posterTexture, poster.GetComponent<Renderer>().material.mainTexture);
        }
    }
}
