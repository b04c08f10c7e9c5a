/*
 * Tests the library's Dokumente tab against the test server's media list. It covers listing and
 * selecting files, linking a file to a placed table, rejected commands from a client with the user
 * role, opening a linked file in the shared browser, and removing a link. TableLinkedTo is the
 * shared setup: it places a table, switches to the file tab, waits for the list to load, selects a
 * file and clicks the table to link the two.
 */
using System.Linq;
using _Miveno.Scripts.AssetLibrary;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The server's files in the library's Dokumente tab, linked to a placed object, opened and unlinked.</summary>
    public class DatabaseFileTests : RoomWorld
    {
        /// <summary>
        /// Shortcut to the list UI singleton that all tests here query.
        /// </summary>
        static DatabaseFileListUI List => DatabaseFileListUI.Instance;

        /// <summary>A table placed, then the file's row clicked and the table clicked, all in the library.</summary>
        static AssetLibraryObject TableLinkedTo(string file)
        {
            AssetLibraryTests.Open("RaumdesignObjekteButton");
            AssetLibraryObject table = AssetLibraryTests.Place("Tisch", "1 0 1");
            Do("click MaterialienDokumenteButton");
            // Waits up to 5 seconds until the list has loaded an entry for 1.
            Assert.True(Engine.RunUntil(() => List.GetDatabaseFile(1) != null, 5));
            Do("click " + file);
            Do("hover " + table.name);
            // With a file selected, clicking the object links the file to it.
            Do("key Mouse0");
            return table;
        }

        [Fact]
        public void TheDokumenteTabListsTheServersFilesAndClosesWithTheLibrary()
        {
            AssetLibraryTests.Open("MaterialienDokumenteButton");
            // The wait for entry 5 makes sure the whole list has loaded before rows are checked.
            Assert.True(Engine.RunUntil(() => List.GetDatabaseFile(5) != null, 5));
            string shown = ConsolePlayer.Show();
            foreach (string row in new[] { "tafelbild.png", "klang.mp3", "skript.pdf", "notizen.txt" })
                Assert.Contains(row + " [button]", shown);
            Assert.Contains("Videos werden nicht unterstützt", shown);
            // Video rows are listed but cannot be selected.
            Do("click film.mp4");
            Assert.False(List.IsDbFileSelected());
            Do("click skript.pdf");
            // The file name comes without its extension, and the file type picks the billboard
            // sprite.
            Assert.Equal("skript", List.GetActiveDbFile().GetFileName());
            Assert.Equal(BillboardSpriteType.pdf, List.GetActiveDbFile().GetBillboardSpriteType());

            // Closed with the library, the list forgets the selection.
            Do("click AssetLibraryButton");
            Assert.False(List.Active);
            // Closing the library also clears the file selection.
            Assert.False(List.IsDbFileSelected());
        }

        [Fact]
        public void AFileThenAnObjectClickedLinksTheFileWithItsBillboardAndName()
        {
            AssetLibraryObject table = TableLinkedTo("tafelbild.png");
            Assert.True(table.IsDatabaseFileObject());
            Assert.Equal(1, table.GetDatabaseFile().GetMediaId());
            // A linked image shows the image billboard and a name label on the object.
            Assert.True(table.transform.Find("Billboard_image(Clone)").gameObject.activeSelf);
            Assert.Equal("tafelbild", table.GetComponentInChildren<TextMeshPro>().text);
            // Another file over it would replace the link.
            Do("click klang.mp3");
            Do("hover " + table.name);
            // Hovering a linked object while another file is selected warns that the link will be
            // overwritten.
            Assert.Equal("Verknüpfte Datei wird überschrieben!", AssetLibraryUIManager.Instance.overwriteTooltip.value.text);
        }

        [Fact]
        public void AnotherUsersClientNeitherRelinksNorUnlinksTheProfessorsObject()
        {
            AssetLibraryObject table = TableLinkedTo("tafelbild.png");
            // A second peer with the plain user role sends commands for the table.
            var anna = Peer("anna");
            MirrorPeers.Command(anna, "CmdSetRole", "ROLE_USER");
            MirrorPeers.Command(anna, table.netIdentity, "CmdAttachDatabaseFileToObject", 2);
            Engine.RunFor(0.3f);
            // After 0.3 seconds the table still holds media 1, so the attach command had no
            // effect.
            Assert.Equal(1, table.GetDatabaseFile().GetMediaId());

            MirrorPeers.Command(anna, table.netIdentity, "CmdDeleteFileAssignment");
            Engine.RunFor(0.3f);
            // The delete command from the same peer is ignored as well.
            Assert.True(table.IsDatabaseFileObject());
        }

        [Fact]
        public void ALinkedObjectClickedInNormalModeOpensTheFileInTheSharedBrowserBeforeTheUser()
        {
            AssetLibraryObject table = TableLinkedTo("skript.pdf");
            // Closing the library returns to normal mode, where clicking an object opens its file.
            Do("click AssetLibraryButton");
            Do("hover " + table.name);
            Do("key Mouse0");
            var browser = DatabaseFileAccessManager.Instance.GetWebbrowser();
            // The shared browser loads the file's URL under the server's media path.
            Assert.Equal(Server.Url + "/media/skript.pdf", browser.WebView.Url);
            Transform view = Camera.main.transform;
            // The browser's canvas is placed 2 units in front of the camera.
            Assert.Equal(view.position + view.forward * 2f, browser.GetComponentInParent<Canvas>().transform.position);
        }

        [Fact]
        public void TheDeleteToggleThenAClickRemovesTheLinkAndItsBillboard()
        {
            AssetLibraryObject table = TableLinkedTo("klang.mp3");
            // Turning on the delete toggle clears any file selection.
            Do("click DeleteFileAssignmentToggle");
            Assert.False(List.IsDbFileSelected());
            Do("hover " + table.name);
            Do("key Mouse0");
            Assert.False(table.IsDatabaseFileObject());
            // Both the billboard and the name label are removed, and the toggle switches itself
            // off after one use.
            Assert.DoesNotContain(table.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Billboard") || t.name == "DbFileNameText");
            Assert.False(List.IsDeleteFileAssignmentActive());
        }
    }
}
