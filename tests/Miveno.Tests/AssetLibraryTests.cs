/*
 * Drives the asset library through console commands as a placing user would, and checks tabs,
 * placement, blocking, deletion rights, team binding, moving, editing and chair seating. The
 * constructor records every library object the room already holds, and Placed subtracts that set,
 * so each test sees only what it added itself. AllPlaced still includes the room's own objects.
 * Open has to come before Place, because a card is clicked by name and the tab must be showing for
 * that click to land.
 */
using System.Linq;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using Mirror;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The asset library in the room, joined as the data file's professor.</summary>
    public class AssetLibraryTests : RoomWorld
    {
        /// <summary>
        /// Read through the static Instance on every use, so it always reflects the manager the
        /// room currently holds.
        /// </summary>
        static AssetLibraryManager Library => AssetLibraryManager.Instance;

        /// <summary>What the room placed itself (its default seating) before the test.</summary>
        readonly AssetLibraryObject[] roomPlaced;

        public AssetLibraryTests()
        {
            // Recorded once, before any test step runs. Every later set difference against it
            // leaves only objects the test created, placed or not.
            roomPlaced = Object.FindObjectsOfType<AssetLibraryObject>();
        }

        /// <summary>
        /// The isPlaced filter leaves out a preview that is still being dragged, which is also an
        /// AssetLibraryObject.
        /// </summary>
        static AssetLibraryObject[] AllPlaced => Object.FindObjectsOfType<AssetLibraryObject>().Where(a => a.isPlaced).ToArray();

        /// <summary>
        /// Recomputed on each read. Except compares object references, so the room's default
        /// seating never appears here.
        /// </summary>
        AssetLibraryObject[] Placed => AllPlaced.Except(roomPlaced).ToArray();

        internal static void Open(string tab)
        {
            Do("click AssetLibraryButton");
            Do("click " + tab);
        }

        /// <summary>A card click, the mouse on the floor at that point, a left click.</summary>
        internal static AssetLibraryObject Place(string asset, string at)
        {
            // Card, then hover, then click: the click places wherever the mouse last hovered. The
            // result is the last placed object the search returns, and null if nothing is placed.
            Do("click " + asset + "_Preview");
            Do("hover Floor " + at);
            Do("key Mouse0");
            return AllPlaced.LastOrDefault();
        }

        /// <summary>The mouse on a placed object, then a key.</summary>
        static void Press(string key, AssetLibraryObject placed)
        {
            // The key acts on the object under the mouse, so the hover must come first.
            Do("hover " + placed.name);
            Do("key " + key);
        }

        [Fact]
        public void ATabShowsItsContentAreaAloneAndACharacterCardPlacesItsCharacter()
        {
            Open("MaterialienObjekteButton");
            // Only active objects are found, so exactly one Content name under the library UI
            // means every other tab's area is hidden.
            string[] shown = Object.FindObjectsOfType<Transform>().Where(t => t.name.EndsWith("Content") && t.IsChildOf(AssetLibraryUIManager.Instance.transform)).Select(t => t.name).ToArray();
            Assert.Equal(new[] { "MaterialienObjekteContent" }, shown);
            Assert.Contains("Globus_Preview", ConsolePlayer.Show());

            Do("click DidaktikCharaktereButton");
            // Single fails the test unless exactly one card carries this header.
            var card = Object.FindObjectsOfType<UICharacterDisplay>().Single(c => c.Header == "Lia");
            Assert.Equal("Lia_Preview", card.transform.Find("PreviewContainer").GetChild(0).name);
            // A click on the card's header text, not only its preview, starts placing the
            // character.
            Do("click " + ConsolePlayer.PathOf(card.transform.Find("TextBox/Texts/Header").gameObject));
            Assert.True(Library.isPlacingPrefab);
        }

        [Fact]
        public void ACardClickMakesATestObjectAndAClickPlacesTheAssetForEveryone()
        {
            Open("RaumdesignObjekteButton");
            Do("click Tisch_Preview");
            Do("hover Floor 2 0 1");
            // Before any click, the dragged test object already exists at the hovered point but is
            // not yet placed.
            var test = Object.FindObjectsOfType<AssetLibraryObject>().Except(roomPlaced).Single();
            Assert.False(test.isPlaced);
            Assert.Equal(new Vector3(2, 0, 1), test.transform.position);

            Do("key Mouse0");
            AssetLibraryObject table = Placed.Single();
            // Unity's overloaded equality makes the destroyed test object compare equal to null.
            // The click replaced it with a new placed object and ended placing mode.
            Assert.True(test == null && !Library.isPlacingPrefab);
            Assert.Equal(new Vector3(2, 0, 1), table.transform.position);
            // The placed copy is spawned on the server and carries the placer's username and the
            // asset's ID.
            Assert.True(NetworkServer.spawned.ContainsKey(table.netId));
            Assert.Equal("lehrer", table.spawnerUsername);
            Assert.Equal(1, table.assetID);

            // Over the table a new one is blocked; Escape drops it.
            Do("click Pflanze_Preview");
            Do("hover Floor 2 0 1");
            Do("key Mouse0");
            // A click on the spot the table occupies sets the block flag and places nothing.
            Assert.True(Library.placementBlocked);
            Assert.Single(Placed);
            Do("key Escape");
            Assert.False(Library.isPlacingPrefab);
            // After Escape only the table is left among non-room objects, so the blocked test
            // object is gone as well.
            Assert.Single(Object.FindObjectsOfType<AssetLibraryObject>().Except(roomPlaced));
        }

        [Fact]
        public void DeleteRemovesAnOwnObjectButNotAnotherUsersForAUser()
        {
            Open("RaumdesignObjekteButton");
            AssetLibraryObject plant = Place("Pflanze", "1 0 1");
            // Changing the shared profile in place switches whose key press the library sees,
            // without signing in again.
            UserProfileSettings user = MainManager.Instance.UserProfileSettings;
            (user.username, user.role) = ("schueler", "ROLE_USER");
            Press("Delete", plant);
            // A plain user who did not place the plant cannot delete it, and the tooltip shows the
            // refusal.
            Assert.True(plant != null);
            Assert.Equal("Du kannst dieses Objekt nicht entfernen!", AssetLibraryUIManager.Instance.instructionTooltip.value.text);

            // The role stays ROLE_USER. Only the name now matches the spawner, and that alone is
            // enough for the delete to go through.
            user.username = "lehrer";
            Press("Delete", plant);
            Assert.True(plant == null);
            Assert.Empty(Placed);
        }

        [Fact]
        public void OnlyAnAdminOrAProfessorBindsAnAvatarToATeam()
        {
            Open("DidaktikCharaktereButton");
            AssetLibraryObject lia = Place("Lia", "2 0 -2");
            var anna = Peer("anna");
            // The peer first makes itself a plain user, then sends the bind through the avatar's
            // identity. The server refuses it, so no team is set.
            MirrorPeers.Command(anna, "CmdSetRole", "ROLE_USER");
            MirrorPeers.Command(anna, lia.netIdentity, "CmdBindToTeam", "forschungsteam", "lumi");
            Assert.False(lia.IsTeamMember());

            // Called directly, the bind runs with the host's profile and succeeds.
            lia.CmdBindToTeam("forschungsteam", "lumi");
            Assert.Equal("forschungsteam", lia.GetTeamId());
        }

        [Fact]
        public void RMovesAPlacedObject()
        {
            Open("MaterialienObjekteButton");
            AssetLibraryObject globe = Place("Globus", "1 0 1");
            // R picks the object up again. The next click puts down a fresh object, so the old
            // reference is destroyed while the asset ID carries over.
            Press("R", globe);
            Assert.True(Library.isRepositioningObject);
            Do("hover Floor -2 0 3");
            Do("key Mouse0");
            AssetLibraryObject moved = Placed.Single();
            Assert.True(globe == null);
            Assert.Equal(new Vector3(-2, 0, 3), moved.transform.position);
            Assert.Equal(globe.assetID, moved.assetID);
        }

        [Fact]
        public void EOpensTheEditingMenuOfTheObjectAndClosesTheLibrary()
        {
            Open("RaumdesignObjekteButton");
            AssetLibraryObject wall = Place("RundeWand", "0 0 -3");
            Press("E", wall);
            // Editing opens the object's own menu, closes the library and leaves the game state at
            // Normal.
            Assert.True(EO_RoundedWallUIManager.Instance.Active);
            Assert.False(AssetLibraryUIManager.Instance.Active);
            Assert.Equal(GameState.Normal, GameStateManager.Instance.CurrentState);
        }

        [Fact]
        public void AnAiAvatarPlacedNearAChairSitsOnItButNotAfterACancel()
        {
            Open("DidaktikCharaktereButton");
            Do("click Lia_Preview");
            // Hovering at this point, near a chair, sets placeAvatarOnChair before any click.
            Do("hover Floor -1.3 0 3.6");
            Assert.True(Library.placeAvatarOnChair);
            Do("key Mouse0");
            AssetLibraryObject lia = Placed.Single();
            // The avatar snaps to the chair's SitPosition rather than the hovered point, and its
            // sit trigger is set.
            Assert.Equal(Room.Chairs[1].transform.Find("SitPosition").position, lia.transform.position);
            Assert.True(lia.GetComponent<Animator>().GetBool("sit_trigger"));
            Assert.False(Library.placeAvatarOnChair);

            // One taken back from a chair with Escape leaves no seat for the next.
            Do("click Leon_Preview");
            // Escape cancels while hovering near another chair. The later Place at a free point
            // must land exactly there, which shows the cancel left no pending seat.
            Do("hover Floor 1 0 3.6");
            Do("key Escape");
            Open("DidaktikCharaktereButton");
            Assert.Equal(new Vector3(2, 0, -2), Place("Leon", "2 0 -2").transform.position);
        }
    }
}
