/*
 * Drives chatbot teams through the room's UI. PlaceTeam picks a preset in the asset library and
 * places its members, Talk opens the team chat on one avatar, and Bubbles reads the chat panel's
 * text back. Placed sorts placed members by x; since PlaceTeam puts them at x = -2, 0 and 2,
 * indexes 0 to 2 follow the roster order the turns use. SendReady signals that every member's turn
 * is done. A stored token lets PlaceTeam skip the prompt, and the replay tests call the chat
 * component directly without placing anyone.
 */
using System.Linq;
using _Miveno.Scripts.AssetLibrary;
using Miveno.Chatbots.Team;
using Miveno.Chatbots.Team.Core;
using Miveno.Example;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>Chatbot teams in the room: the library's Teams tab, placing a team, its chat panel, speech and lip sync.</summary>
    public class TeamTests : RoomWorld
    {
        /// <summary>
        /// Sorting by x turns the scene's find order, which is not fixed, into the left-to-right
        /// placement order.
        /// </summary>
        static AssetLibraryObject[] Placed =>
            Object.FindObjectsOfType<AssetLibraryObject>().Where(a => a.isPlaced && a.IsTeamMember()).OrderBy(a => a.transform.position.x).ToArray();

        /// <summary>Chooses the team in that row of the Teams tab and places its three members from left to right.</summary>
        internal static void PlaceTeam(int row, string token = null)
        {
            AssetLibraryTests.Open("DidaktikTeamsButton");
            Do("click TeamEntry(Clone)#" + row);
            // With no token, placing relies on one already stored; with a token, the prompt that
            // opens on choosing the team is filled and confirmed.
            if (token != null)
            {
                Do("type TokenInput " + token);
                Do("click Confirm Button");
            }
            // Three steps at x = -2, 0 and 2: the first member lands leftmost and so becomes
            // Placed[0].
            for (int x = -2; x <= 2; x += 2)
            {
                // Each member waits until the library is placing a prefab again before the floor
                // click puts it down.
                Assert.True(Engine.RunUntil(() => AssetLibraryManager.Instance.isPlacingPrefab, 5));
                Do("hover Floor " + x + " 0 2");
                Do("key Mouse0");
            }
        }

        /// <summary>Leaves build mode and clicks the avatar: the mode picker, then the local conversation and the service's first answer.</summary>
        void Talk(AssetLibraryObject avatar)
        {
            Do("key Escape");
            Do("hover " + avatar.name);
            Do("key Mouse0");
            Do("click LocalChatButton");
            // Waits up to 10 for the first message body, which is the service's answer on opening
            // the team.
            Assert.True(Engine.RunUntil(() => Bubbles("Message").Length > 0, 10));
        }

        /// <summary>
        /// "Message" names the text bodies and "MessageOwner" the sender names; only texts under
        /// the team chat panel count.
        /// </summary>
        string[] Bubbles(string part) => Object.FindObjectsOfType<TMP_Text>()
            .Where(t => t.name == part && t.transform.IsChildOf(Room.TeamChatPanel)).Select(t => t.text).ToArray();

        /// <summary>
        /// The send button is disabled while turns run and becomes interactable again when the last
        /// turn ends.
        /// </summary>
        static bool SendReady => ConsolePlayer.Find("TeamSendButton", out _).GetComponent<UnityEngine.UI.Button>().interactable;

        [Fact]
        public void TheTeamsTabListsThePresetsAndPlacesAChosenTeamMemberByMemberAfterTheToken()
        {
            // Row 1 selects the research team, and the token goes into the prompt that opens on
            // choosing it.
            PlaceTeam(1, "kb_sk_klasse7a");
            Assert.Equal(new[] { "Forschungsteam", "Debattierclub" },
                Object.FindObjectsOfType<TeamEntryButton>().Select(e => e.GetComponentInChildren<TMP_Text>().text));
            // Humboldt and Curie have avatars of their own; Lumi has none and is played by the first character.
            Assert.Equal(new[] { 39, 40, 6 }, Placed.Select(a => a.assetID));
            Assert.Equal(new[] { "humboldt", "curie", "lumi" }, Placed.Select(a => a.GetCharacterId()));
            Assert.All(Placed, a => Assert.Equal("forschungsteam", a.GetTeamId()));
            // The console view shows the placement status with the member count.
            Assert.Contains("TeamStatus \"Team platziert: 3 Mitglieder.\"", ConsolePlayer.Show());
        }

        [Fact]
        public void AQuestionGetsATurnPerMemberInRosterOrderEachSpokenByItsAvatar()
        {
            // Storing the token first means PlaceTeam meets no prompt.
            PlayerTokenStore.Default.Save("kb_sk_klasse7a");
            PlaceTeam(1);
            // Talking to any member, here the middle one, opens the whole team.
            Talk(Placed[1]);
            Assert.Equal("Team \"Forschungsteam\" (sequential) bereit. 3 Assistenten.", Bubbles("Message").Single());

            Do("type TeamChatInput Warum ist der Himmel blau?");
            Do("submit TeamChatInput");
            // Sending starts the turns, so the button turns off at once.
            Assert.False(SendReady);
            // Each avatar's mouth driver (uLipSync, visemes, blend shapes) opens its mouth in its turn.
            foreach (AssetLibraryObject avatar in Placed)
                Assert.True(Engine.RunUntil(() => MouthOpening(avatar) > 0.1f, 60), avatar.name);
            // Allows up to 120 for all three turns, text and speech, to finish.
            Assert.True(Engine.RunUntil(() => SendReady, 120));
            Assert.Equal(new[] { "Du", "Alexander von Humboldt", "Marie Curie", "Lumi" }, Bubbles("MessageOwner"));
            // The first two bodies are the ready message and the question itself, so Skip(2)
            // leaves the three answers, each on topic.
            Assert.All(Bubbles("Message").Skip(2), text => Assert.Contains("Himmel", text));
            // Each avatar spoke its turn and made the gesture its tag names.
            string[] gestures = { "thinking_trigger", "nod_trigger", "adult_point_trigger" };
            for (int i = 0; i < 3; i++)
            {
                // A clip longer than one second shows that each member was given actual speech.
                Assert.True(Placed[i].GetComponent<AudioSource>().clip.length > 1f);
                // gestures[i] pairs with Placed[i], which is roster order.
                Assert.True(Placed[i].GetComponent<Animator>().GetBool(gestures[i]));
            }
        }

        [Fact]
        public void SpeechStoppedMidTurnAsAPresentationDoesLetsTheTurnsGoOn()
        {
            PlayerTokenStore.Default.Save("kb_sk_klasse7a");
            PlaceTeam(1);
            Talk(Placed[0]);
            Do("type TeamChatInput Wie entsteht ein Regenbogen?");
            Do("submit TeamChatInput");
            // Waits for the first member's speech to start, so the stop cuts it off mid-turn.
            Assert.True(Engine.RunUntil(() => Placed[0].GetComponent<AvatarSpeechPlayer>()?.IsSpeaking == true, 30));
            foreach (AvatarSpeechPlayer speech in Object.FindObjectsOfType<AvatarSpeechPlayer>())
                speech.StopSpeaking();
            Assert.True(Engine.RunUntil(() => SendReady, 120));
            // Four owners means the user plus all three members, so the cut speech did not stall
            // the turns.
            Assert.Equal(4, Bubbles("MessageOwner").Length);
        }

        [Fact]
        public void ARejectedTokenIsClearedAndThePromptsNewTokenOpensTheTeam()
        {
            PlayerTokenStore.Default.Save("kb_sk_klasse7a");
            PlaceTeam(1);
            // The debate team's token does not open the research team.
            PlayerTokenStore.Default.Save("kb_sk_debatte");
            Talk(Placed[0]);
            // An authentication failure clears the stored token and asks for a new one.
            Assert.False(PlayerTokenStore.Default.HasToken);
            Assert.Equal("Dein KI-Assistenten-Token ist nicht mehr gültig. Bitte gib einen neuen ein.", Bubbles("Message").Single());
            Assert.Contains("BearerTokenWindow", ConsolePlayer.Show());

            Do("type TokenInput kb_sk_klasse7a");
            Do("click Confirm Button");
            // A second body, the ready message, appears once the new token opens the team.
            Assert.True(Engine.RunUntil(() => Bubbles("Message").Length == 2, 5));
            Assert.StartsWith("Team \"Forschungsteam\"", Bubbles("Message")[1]);
        }

        [Fact]
        public void AnErrorThatIsNoAuthFailureKeepsTheToken()
        {
            PlayerTokenStore.Default.Save("kb_sk_klasse7a");
            // Switches the chat component to replay before opening the team, so no live service is
            // asked.
            SceneBuilder.Set(Room.TeamChat, "useReplayClient", true);
            // No recording of this room's team: the error names it, digits and all.
            Room.TeamChat.OpenTeam("raum401");
            // The token survives because this error is not an authentication failure.
            Assert.True(PlayerTokenStore.Default.HasToken);
            Assert.Equal("Team konnte nicht geladen werden: Keine Aufnahme für das Team raum401.", Bubbles("Message").Single());
        }

        [Fact]
        public void TheReplayClientPlaysTheRecordedStreamOfTheTeam()
        {
            SceneBuilder.Set(Room.TeamChat, "useReplayClient", true);
            // Asks without placing a team, and the recorded stream still produces one turn per
            // member.
            Room.TeamChat.AskTeam("forschungsteam", "Egal was");
            Assert.True(Engine.RunUntil(() => SendReady, 60));
            Assert.Equal(new[] { "Du", "Alexander von Humboldt", "Marie Curie", "Lumi" }, Bubbles("MessageOwner"));
            // Index 2 is the first member's answer, which carries the recorded text.
            Assert.Contains("Was macht eine gute Forscherin aus?", Bubbles("Message")[2]);
        }

        static float MouthOpening(AssetLibraryObject avatar)
        {
            // Reads the avatar's first skinned mesh, whose blend shapes the mouth driver moves.
            var face = avatar.GetComponentInChildren<SkinnedMeshRenderer>();
            // Sums every blend-shape weight, so any mouth shape that moves pushes the total past
            // the 0.1 the speech test waits for.
            return Enumerable.Range(0, face.sharedMesh.blendShapeCount).Sum(face.GetBlendShapeWeight);
        }
    }
}
