using System.Linq;
using _Miveno.Scripts.AssetLibrary;
using Miveno.Chatbots.Team;
using Miveno.Chatbots.Team.Core;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>Chatbot teams in the room: the library's Teams tab, placing a team, its chat panel, speech and lip sync.</summary>
    public class TeamTests : RoomWorld
    {
        static AssetLibraryObject[] Placed =>
            Object.FindObjectsOfType<AssetLibraryObject>().Where(a => a.isPlaced && a.IsTeamMember()).OrderBy(a => a.transform.position.x).ToArray();

        /// <summary>Chooses the team in that row of the Teams tab and places its members from left to right.</summary>
        static void PlaceTeam(int row, string token = null)
        {
            Do("click AssetLibraryButton");
            Do("click DidaktikTeamsButton");
            Do("click TeamEntry(Clone)#" + row);
            if (token != null)
            {
                Do("type TokenInput " + token);
                Do("click Confirm Button");
            }
            for (int x = -2; Engine.RunUntil(() => AssetLibraryManager.Instance.isPlacingPrefab, 5); x += 2)
            {
                Do("hover Floor " + x + " 0 2");
                Do("key Mouse0");
            }
        }

        [Fact]
        public void TheTeamsTabListsThePresetsAndPlacesAChosenTeamMemberByMemberAfterTheToken()
        {
            PlaceTeam(1, "kb_sk_klasse7a");
            Assert.Equal(new[] { "Forschungsteam", "Debattierclub" },
                Object.FindObjectsOfType<TeamEntryButton>().Select(e => e.GetComponentInChildren<TMP_Text>().text));
            // Humboldt and Curie have avatars of their own; Lumi has none and is played by the first character.
            Assert.Equal(new[] { 39, 40, 6 }, Placed.Select(a => a.assetID));
            Assert.Equal(new[] { "humboldt", "curie", "lumi" }, Placed.Select(a => a.GetCharacterId()));
            Assert.All(Placed, a => Assert.Equal("forschungsteam", a.GetTeamId()));
            Assert.Contains("TeamStatus \"Team platziert: 3 Mitglieder.\"", ConsolePlayer.Show());
        }

        [Fact]
        public void EachMouthDriverMovesTheFaceWhileTheAvatarSpeaksAndClosesItAfter()
        {
            PlayerTokenStore.Default.Save("kb_sk_klasse7a");
            PlaceTeam(2);
            Assert.Equal(new[] { "sokrates", "humboldt", "curie" }, Placed.Select(a => a.GetCharacterId()));
            var clip = AudioClip.Create("Stimme", 24000, 1, 24000, false);
            clip.SetData(Enumerable.Range(0, 24000).Select(i => 0.3f * Mathf.Sin(i * 0.12f)).ToArray(), 0);
            foreach (AssetLibraryObject avatar in Placed)
                avatar.gameObject.AddComponent<AvatarSpeechPlayer>().Speak("[Nicken] Ja.", null, clip, null);

            Engine.RunFor(0.5f);
            Assert.All(Placed, a => Assert.True(MouthOpening(a) > 0.1f, a.name + " " + MouthOpening(a)));
            Engine.RunFor(1f);
            Assert.All(Placed, a => Assert.Equal(0f, MouthOpening(a)));
        }

        static float MouthOpening(AssetLibraryObject avatar)
        {
            var face = avatar.GetComponentInChildren<SkinnedMeshRenderer>();
            return Enumerable.Range(0, face.sharedMesh.blendShapeCount).Sum(face.GetBlendShapeWeight);
        }
    }
}
