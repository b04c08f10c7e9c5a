using System.Linq;
using Miveno.Chatbots.Presentation;
using Mirror;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The presentation: one user asks in front of everyone, each client shows the panel and plays the turns.</summary>
    public class PresentationTests : RoomWorld
    {
        private NetworkConnectionToClient anna;

        public PresentationTests()
        {
            anna = Peer("anna");
        }

        private static PresentationSession Session => PresentationSession.Instance;

        private GameObject PresentationPanel => Room.Presentation.transform.Find("PresentationPanel").gameObject;

        private T[] AnnaGot<T>() => MirrorPeers.Received(anna).OfType<T>().ToArray();

        private static bool Visible(string name) => GameObject.Find(name) != null;

        [Fact]
        public void BeginningShowsThePanelEverywhereWithTheInputRowOnlyForThePresenter()
        {
            Session.RequestBegin("lehrer", "Klimawandel", "");
            Engine.RunFor(0.3f);
            Assert.True(PresentationPanel.activeSelf);
            Assert.True(Visible("PresentationInput"));
            Assert.Contains("\"Klimawandel\"", ConsolePlayer.Show());
            var begin = Assert.Single(AnnaGot<PresentationSession.BeginMessage>());
            Assert.Equal(Player.GetComponent<NetworkIdentity>().netId, begin.presenterNetId);
            Assert.Equal("lehrer", begin.presenterName);
        }

        [Fact]
        public void AViewerSeesNoInputRowAndItsCloseOnlyHidesThePanel()
        {
            MirrorPeers.Send(anna, new PresentationSession.BeginMessage { presenterName = "anna", title = "Vulkane", teamId = "" });
            Engine.RunFor(0.3f);
            Assert.True(PresentationPanel.activeSelf);
            Assert.False(Visible("PresentationInput"));
            Assert.Equal(anna.identity.netId, Session.PresenterNetId);

            Do("click Close");
            Assert.False(PresentationPanel.activeSelf);
            Assert.True(Session.IsActive);
            Assert.Empty(AnnaGot<PresentationSession.EndMessage>());
        }

        [Fact]
        public void ASecondBeginIsRejectedAndThePresentersCloseEndsItForAll()
        {
            Session.RequestBegin("lehrer", "Klimawandel", "");
            Engine.RunFor(0.3f);
            MirrorPeers.Send(anna, new PresentationSession.BeginMessage { presenterName = "anna", title = "Vulkane", teamId = "" });
            Assert.Equal("Es läuft bereits eine Präsentation", Assert.Single(AnnaGot<PresentationSession.RejectedMessage>()).reason);
            Assert.Single(AnnaGot<PresentationSession.BeginMessage>());

            Do("click Close");
            Assert.False(Session.IsActive);
            Assert.False(PresentationPanel.activeSelf);
            Assert.Single(AnnaGot<PresentationSession.EndMessage>());
        }

        [Fact]
        public void MinimisingShowsThePillWithTheUnreadTurns()
        {
            Session.RequestBegin("lehrer", "Klimawandel", "");
            Engine.RunFor(0.3f);
            Do("click Minimize");
            Assert.False(Visible("PresentationTitle"));
            Session.SendTurnText(1, "c1", "Ada", "Erstens.", false, 0);
            Session.SendTurnText(2, "c1", "Ada", "Zweitens.", false, 0);
            Engine.RunFor(0.3f);
            Assert.Contains("2 neu", ConsolePlayer.Show());
            Do("click MinimizedPill");
            Assert.True(Visible("PresentationTitle"));
        }
    }
}
