using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>Colouring a placed table and chair from the library's Farbe tab, joined as the data file's professor.</summary>
    public class ColoringTests : RoomWorld
    {
        private readonly GameObject table, chair;
        private readonly List<Color> presets = Resources.Load<ColorVariants>("ColorVariants").colors;

        public ColoringTests()
        {
            AssetLibraryTests.Open("RaumdesignObjekteButton");
            table = Place("Tisch", "2 0 1");
            chair = Place("Stuhl", "-2 0 1");
            Do("click RaumdesignFarbeButton");
        }

        private static GameObject Place(string asset, string at)
        {
            AssetLibraryTests.Place(asset, at);
            return GameObject.Find(asset + "(Clone)");
        }

        /// <summary>The log lines written while the action runs.</summary>
        private static List<string> LogsDuring(System.Action action)
        {
            var lines = new List<string>();
            System.Action<LogType, string> log = (type, line) => lines.Add(line);
            Debug.Logged += log;
            try
            {
                action();
            }
            finally
            {
                Debug.Logged -= log;
            }
            return lines;
        }

        /// <summary>The mouse on the object in the room, a left click.</summary>
        private static void Pick(GameObject placed)
        {
            Do("hover " + placed.name);
            Do("key Mouse0");
        }

        private static ColorablePart Part(GameObject placed, string name) => placed.GetComponentsInChildren<ColorablePart>().First(p => p.name == name);

        private static Color Colour(GameObject placed, string name) => Part(placed, name).GetCurrentColor();

        [Fact]
        public void ClickedObjectsAreListedAndAClickAgainTakesOneBackButNotForAnotherUsersObject()
        {
            Pick(table);
            Pick(chair);
            string shown = ConsolePlayer.Show();
            Assert.Contains("\"Anzahl: 2\"", shown);
            Assert.Contains("\"Tisch\"", shown);
            Assert.Contains("\"Stuhl\"", shown);

            Pick(table);
            Assert.Contains("\"Anzahl: 1\"", ConsolePlayer.Show());
            // A user may colour only what they placed.
            UserProfileSettings user = MainManager.Instance.UserProfileSettings;
            (user.username, user.role) = ("schueler", "ROLE_USER");
            Pick(table);
            Assert.Contains("\"Anzahl: 1\"", ConsolePlayer.Show());

            // Opened again (after another tab), the menu's button clears once per click: its log line is its trace.
            Do("click RaumdesignObjekteButton");
            Do("click RaumdesignFarbeButton");
            Assert.Single(LogsDuring(() => Do("click ClearSelectionButton")), "DEBUG: Called ClearSelectedItemsList");
        }

        [Fact]
        public void FinishingTheSelectionBuildsARowPerObjectPartAndPartGroupAndCollapsingHidesTheGroupsRows()
        {
            Pick(table);
            Pick(chair);
            Do("click FinishSelectionButton");
            Assert.Contains("\"Ausgewählt: 2\"", ConsolePlayer.Show());
            Assert.Equal(2, Room.ColoringMenu.GetComponentsInChildren<UIColorableObject>().Length);
            Assert.Equal(new[] { "Tischplatte", "Tischbein", "Tischbein", "Tischbein", "Tischbein", "Sitz", "Lehne", "Gestell" },
                Room.ColoringMenu.GetComponentsInChildren<UIColorablePart>(true).Select(r => r.GetComponentInChildren<TMP_Text>(true).text));
            Assert.Equal("Tischbein", Room.ColoringMenu.GetComponentInChildren<UIColorablePartCollection>(true).GetComponentInChildren<TMP_Text>(true).text);

            // The table's parts, then the legs' group.
            Do("click DetailedViewButton");
            Do("click DetailedViewButton#2");
            Assert.Equal(5, ConsolePlayer.Show().Split("\"Tischbein\"").Length - 1);
            Do("click DetailedViewButton");
            Assert.DoesNotContain("\"Tischbein\"", ConsolePlayer.Show());
        }

        [Fact]
        public void APreviewColoursLocallyAndClosingThePickerReturnsToTheSyncedColour()
        {
            // Another user's client has coloured the legs.
            foreach (ColorablePart leg in table.GetComponentsInChildren<ColorablePart>().Where(p => p.name == "Tischbein"))
            {
                Command(leg, "CmdSetColor", presets[5]);
            }
            Pick(table);
            Do("click FinishSelectionButton");
            Do("click ColorPickerButton");
            Do("click ColorVariant2");
            Assert.Equal(presets[1], Colour(table, "Tischplatte"));
            Assert.Equal(presets[1], Colour(table, "Tischbein"));

            // The table's preview is dropped: the top is white again, the legs keep the synced colour,
            // also when the preview was the standard colour.
            Do("click ColorPickerButton");
            Assert.Equal(Color.white, Colour(table, "Tischplatte"));
            Assert.Equal(presets[5], Colour(table, "Tischbein"));
            Do("click ColorPickerButton");
            Do("click ColorVariant1");
            Do("click ColorPickerButton");
            Assert.Equal(presets[5], Colour(table, "Tischbein"));
        }

        [Fact]
        public void FinishingAppliesThePreviewForEveryoneAndAnotherClientsColourReachesThisOne()
        {
            Pick(table);
            Pick(chair);
            Do("click FinishSelectionButton");
            // "Colour all" leaves the chair's frame as it is.
            Do("click ColorAllButton");
            Do("click ColorVariant2");
            Do("click FinishColoringButton");
            Assert.False(Room.ColoringMenu.Active);
            Assert.False(Room.AssetLibraryWindow.Active);
            Assert.Equal(presets[1], Colour(table, "Tischbein"));
            Assert.Equal(presets[1], Colour(chair, "Sitz"));
            Assert.Equal(Color.white, Colour(chair, "Gestell"));

            Command(Part(chair, "Lehne"), "CmdSetColor", presets[4]);
            Assert.Equal(presets[4], Colour(chair, "Lehne"));
        }

        [Fact]
        public void ARowsResetReturnsItsObjectToTheStandardColour()
        {
            Command(Part(chair, "Sitz"), "CmdSetColor", presets[3]);
            Command(Part(chair, "Gestell"), "CmdSetColor", presets[3]);
            Pick(chair);
            Do("click FinishSelectionButton");
            Do("click ResetButton");
            Assert.Equal(Color.white, Colour(chair, "Sitz"));
            Assert.Equal(Color.white, Colour(chair, "Gestell"));
        }

        [Fact]
        public void PartsGoneWithTheRoomAskForNoColourWhenThePlayerSpawnsAgain()
        {
            Do("click AssetLibraryButton");
            Do("click MenuButton");
            Do("click QuitButton");
            // The room's parts now are the server's own, which ask nothing.
            Assert.DoesNotContain(LogsDuring(Join), l => l.StartsWith("Requesting current color"));
        }

        [Fact]
        public void ALateJoinersClientIsSentTheColoursThatAreNotStandard()
        {
            Command(Part(table, "Tischplatte"), "CmdSetColor", presets[2]);
            Peer("anna");
            // Her client's parts ask for their colours once her player is there: the stand-in runs no
            // peer's client code, so each part's request is sent for it.
            List<string> sent = LogsDuring(() =>
            {
                foreach (ColorablePart part in table.GetComponentsInChildren<ColorablePart>())
                {
                    Command(part, "CmdRequestCurrentColor", "anna");
                }
            });
            // The answer is a ClientRpc, a plain call in the stand-in that no peer records: its line is its trace.
            Assert.Equal(new[] { "Sending colored state to player anna: " + presets[2] }, sent.Where(l => l.StartsWith("Sending")));
        }
    }
}
