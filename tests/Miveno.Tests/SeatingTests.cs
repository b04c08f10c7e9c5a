using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The room's podium, doors and poster.</summary>
    public class RoomFurnishingTests : RoomWorld
    {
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
            Assert.Equal("Podium einfahren", Label(PodiumButton("TogglePodiumButton")));
            Assert.Equal("Podium und Infoboards ausfahren", Label(PodiumButton("TogglePodiumAndBoardButton")));

            // Someone on the podium's area: nothing may move.
            Player.transform.position = Room.Podium.transform.position;
            Engine.RunFor(0.1f);
            Assert.False(PodiumButton("TogglePodiumButton").enabled);
            Assert.StartsWith("Es sind keine Aktionen möglich.", Room.PodiumPanel.transform.Find("Status").GetComponent<TMPro.TMP_Text>().text);
            Player.transform.position = Vector3.zero;
            Engine.RunFor(0.1f);
            Do("click TogglePodiumAndBoardButton");
            Assert.True(Room.Podium.BoardsActive && Room.Podium.transform.Find("InfoBoardLeft").gameObject.activeSelf);
        }

        [Fact]
        public void ThePodiumButtonsAreDisabledForAUser()
        {
            MainManager.Instance.UserProfileSettings.role = "ROLE_USER";
            Join();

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
            Player.transform.position = new Vector3(0, 0, -7.5f);
            Engine.RunFor(1f);
            Assert.Equal(left + new Vector3(-0.8f, 0, 0), Room.Doors[0].transform.position);
            Assert.Equal(right + new Vector3(0.8f, 0, 0), Room.Doors[1].transform.position);

            Player.transform.position = Vector3.zero;
            Engine.RunFor(1f);
            Assert.Equal(left, Room.Doors[0].transform.position);
            Assert.Equal(right, Room.Doors[1].transform.position);
        }

        [Fact]
        public void APosterTakesItsPicturesProportions()
        {
            var poster = Room.Root.transform.Find("Poster");
            Assert.Equal(new Vector3(4, 2, 1), poster.localScale);
            Assert.Same(poster.GetComponent<PosterAutoScaler>().posterTexture, poster.GetComponent<Renderer>().material.mainTexture);
        }
    }
}
