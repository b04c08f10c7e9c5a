/*
 * Checks the shared presentation across two clients: the local player and a second peer, anna,
 * whose received messages MirrorPeers records. The local user begins sessions through the
 * character picker. AnnaPresents instead sends a BeginMessage from the peer's client, as if the
 * other user presented. Each test then checks the panel, the state of PresentationSession.Instance
 * and the messages the peer received. The constructor stores a player token before the peer joins.
 * The team test replaces it with another token before placing its team.
 */
using System.Collections.Generic;
using System.Linq;
using Miveno.Chatbots.Presentation;
using Miveno.Chatbots.Team;
using Miveno.Chatbots.Team.Core;
using Mirror;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The presentation: one user asks in front of everyone, each client shows the panel and plays the turns.</summary>
    public class PresentationTests : RoomWorld
    {
        /// <summary>
        /// The server's connection to the second client. Its identity is that client's player
        /// object, and everything sent to it is read back through AnnaGot.
        /// </summary>
        private readonly NetworkConnectionToClient anna;

        public PresentationTests()
        {
            PlayerTokenStore.Default.Save("kb_sk_gast");
            anna = Peer("anna");
        }

        private static PresentationSession Session => PresentationSession.Instance;

        private GameObject PresentationPanel => Room.Presentation.transform.Find("PresentationPanel").gameObject;

        /// <summary>
        /// Filters all messages the peer received by type, kept in arrival order.
        /// </summary>
        private T[] AnnaGot<T>() => MirrorPeers.Received(anna).OfType<T>().ToArray();

        /// <summary>
        /// GameObject.Find returns only active objects, so this tells whether the object is active
        /// in the scene.
        /// </summary>
        private static bool Visible(string name) => GameObject.Find(name) != null;

        /// <summary>Clicks the character and chooses to present it to everyone.</summary>
        private static void Present(string character)
        {
            Do("hover " + character);
            // The click opens the hovered character's menu, which holds the PresentationButton.
            Do("key Mouse0");
            Do("click PresentationButton");
        }

        private static void Ask(string question)
        {
            Do("type PresentationInput " + question);
            Do("submit PresentationInput");
        }

        /// <summary>Anna's client presents: its begin goes to the server.</summary>
        private void AnnaPresents()
        {
            // A message from the peer's client to the server. The server fills in the presenter's
            // netId itself, as the viewer test checks against anna's identity.
            MirrorPeers.Send(anna, new PresentationSession.BeginMessage { presenterName = "anna", title = "Vulkane", teamId = "" });
            // Gives the server time to handle the begin and broadcast it before the test asserts.
            Engine.RunFor(0.3f);
        }

        [Fact]
        public void BeginningFromThePickerShowsThePanelToAllWithTheInputRowForThePresenter()
        {
            Present("Lumi");
            Assert.True(PresentationPanel.activeSelf);
            Assert.True(Visible("PresentationInput"));
            Assert.Contains("Title \"Lumi\"", ConsolePlayer.Show());
            // Exactly one begin reaches the other client. It carries the local player's netId and
            // username with the character as its title.
            var begin = Assert.Single(AnnaGot<PresentationSession.BeginMessage>());
            Assert.Equal(Player.GetComponent<NetworkIdentity>().netId, begin.presenterNetId);
            Assert.Equal(("lehrer", "Lumi"), (begin.presenterName, begin.title));
        }

        [Fact]
        public void AViewerSeesNoInputRowAndItsCloseOnlyHidesThePanel()
        {
            AnnaPresents();
            Assert.True(PresentationPanel.activeSelf);
            Assert.False(Visible("PresentationInput"));
            Assert.Equal(anna.identity.netId, Session.PresenterNetId);

            Do("click Close");
            Assert.False(PresentationPanel.activeSelf);
            // Close on a viewer's client only hides its panel. The session stays active and no
            // EndMessage goes out.
            Assert.True(Session.IsActive);
            Assert.Empty(AnnaGot<PresentationSession.EndMessage>());
        }

        [Fact]
        public void AMarkersQuestionBeginsACharactersPresentationAndItsAnswerSpeaksOnTheAvatar()
        {
            Present("MarkerPhotosynthese");
            // Waits up to 15 for the first audio part to reach the peer, which only happens after
            // the marker's question was answered.
            Assert.True(Engine.RunUntil(() => AnnaGot<PresentationSession.TurnAudioMessage>().Length > 0, 15));
            // The held question goes out once the session began, then the answer and its audio.
            Assert.Equal(new[] { "BeginMessage", "PromptMessage", "TurnTextMessage", "TurnAudioMessage" },
                MirrorPeers.Received(anna).Select(m => m.GetType()).Where(t => t.DeclaringType == typeof(PresentationSession)).Select(t => t.Name).Distinct());
            Assert.Equal("Wie funktioniert die Photosynthese?", Assert.Single(AnnaGot<PresentationSession.PromptMessage>()).text);
            var turn = Assert.Single(AnnaGot<PresentationSession.TurnTextMessage>());
            // The answer is attributed to the lumi character, and the avatar netId points at
            // Lumi's object in the room.
            Assert.Equal(("lumi", "Lumi", Room.Lumi.netId), (turn.characterId, turn.speaker, turn.avatarNetId));
            Assert.True(Engine.RunUntil(() => Room.Lumi.GetComponent<AudioSource>()?.isPlaying == true, 5));
        }

        [Fact]
        public void ATeamsTurnsReachTheSecondClientInPartsAndPlayInOrderOnTheMembers()
        {
            // A different token is stored before the team is placed.
            PlayerTokenStore.Default.Save("kb_sk_klasse7a");
            TeamTests.PlaceTeam(1);
            Do("key Escape");
            Present("Curie(Clone)");
            Ask("Warum ist der Himmel blau?");

            // Who speaks, in order, with the clip put together from the parts every client got.
            var spoken = new List<string>();
            Assert.True(Engine.RunUntil(() =>
            {
                var speaking = Object.FindObjectsOfType<AvatarSpeechPlayer>().FirstOrDefault(p => p.GetComponent<AudioSource>()?.isPlaying == true);
                // Each entry joins the speaking object's name and its clip's name, so both the
                // speaker and the turn are recorded.
                string now = speaking != null ? speaking.name + " " + speaking.GetComponent<AudioSource>().clip.name : null;
                // Adds an entry only when the speaker or clip changes. A clip that keeps playing
                // across many frames counts once.
                if (now != null && spoken.LastOrDefault() != now) spoken.Add(now);
                // Done once three turns were heard and nobody is speaking any more. The limit of
                // 120 allows for long synthesized turns.
                return spoken.Count == 3 && speaking == null;
            }, 120));
            // The clip names PresTurn_1 to PresTurn_3 show that the turns played in order, each on
            // its own team member.
            Assert.Equal(new[] { "Humboldt(Clone) PresTurn_1", "Curie(Clone) PresTurn_2", "Lia(Clone) PresTurn_3" }, spoken);

            var turns = AnnaGot<PresentationSession.TurnTextMessage>();
            Assert.Equal(new[] { "Alexander von Humboldt", "Marie Curie", "Lumi" }, turns.Select(t => t.speaker));
            var parts = AnnaGot<PresentationSession.TurnAudioMessage>();
            // Parts are matched to their turn by turnId. Every turn's audio arrived in more than
            // one part.
            Assert.All(turns, t => Assert.True(parts.Count(p => p.turnId == t.turnId) > 1));
            // No part exceeds MaxAudioChunkBytes, which is what forces a turn's audio to be split.
            Assert.All(parts, p => Assert.True(p.chunk.Length <= PresentationSession.MaxAudioChunkBytes));
        }

        [Fact]
        public void ASecondBeginIsRejectedAndThePresenterStillEndsItForAll()
        {
            Present("Lumi");
            AnnaPresents();
            // The local presentation started first, so the peer's begin is refused with this
            // reason. The peer still holds only the first begin.
            Assert.Equal("Es läuft bereits eine Präsentation", Assert.Single(AnnaGot<PresentationSession.RejectedMessage>()).reason);
            Assert.Single(AnnaGot<PresentationSession.BeginMessage>());

            // The presenter asks for a second presentation: the picker tells one runs, the request is refused.
            Do("hover Lumi");
            Do("key Mouse0");
            // With a session running, the picker shows PresentationRunning, and clicking its
            // button sends no new begin.
            Assert.True(Visible("PresentationRunning"));
            Do("click PresentationButton");
            Assert.Single(AnnaGot<PresentationSession.BeginMessage>());

            Do("click Close");
            // Close on the presenter's client ends the session for everyone: the session is
            // inactive, the panel hidden and one EndMessage reaches the peer.
            Assert.False(Session.IsActive);
            Assert.False(PresentationPanel.activeSelf);
            Assert.Single(AnnaGot<PresentationSession.EndMessage>());
        }

        [Fact]
        public void MinimisingShowsThePillWithTheUnreadTurns()
        {
            AnnaPresents();
            Do("click Minimize");
            Assert.False(Visible("PresentationTitle"));
            // Two turns with distinct turnIds arrive while the panel is minimised, and the pill
            // counts both as unread.
            MirrorPeers.Send(anna, new PresentationSession.TurnTextMessage { turnId = 1, characterId = "x", speaker = "Ada", rawText = "Erstens." });
            MirrorPeers.Send(anna, new PresentationSession.TurnTextMessage { turnId = 2, characterId = "x", speaker = "Ada", rawText = "Zweitens." });
            Engine.RunFor(0.3f);
            Assert.Contains("2 neu", ConsolePlayer.Show());
            Do("click MinimizedPill");
            Assert.True(Visible("PresentationTitle"));
        }
    }
}
