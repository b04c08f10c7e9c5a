/*
 * Tests the room's whiteboards through the click UI and peer messages. Each board loads one media
 * item, and one shared panel opens on a clicked board, taking over its browser window until
 * closed. The constructor waits until every board has a content type, so each test starts with all
 * five boards loaded, in the order image, audio, video, document, file. Uploads go through the
 * server's data file and media folder and are announced to peers. Downloads write into a temporary
 * folder the user picks.
 */
using System;
using System.IO;
using System.Linq;
using _Miveno.Scripts.Whiteboard;
using Miveno.Example;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using VoltstroStudios.UnityWebBrowser;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The room's whiteboards: open one, see and play its media, upload and download.</summary>
    public class WhiteboardTests : RoomWorld
    {
        /// <summary>
        /// Each test gets a fresh temporary folder for uploaded and downloaded files.
        /// </summary>
        private readonly string folder = TempFolder("miveno-board-");

        public WhiteboardTests()
        {
            // Waits up to 10 for every board to know its content type, since the tests read it at
            // once.
            Assert.True(Engine.RunUntil(() => Boards.All(b => b.loadedContentType != ContentType.None), 10));
        }

        private WhiteboardScene Whiteboards => Room.Whiteboards;
        private WhiteboardObject[] Boards => Whiteboards.Boards.ToArray();
        private WhiteboardUIPanel BoardPanel => Whiteboards.Panel;

        private void Open(string board)
        {
            // Hovers first, so the click lands on that board.
            Do("hover " + board);
            Do("click " + board);
            Assert.True(BoardPanel.Active);
        }

        [Fact]
        public void ClickingABoardOpensThePanelWithItsContentUntilClosed()
        {
            Do("hover Tafel1");
            // Hovering a board shows its tooltip.
            Assert.Contains("MouseTooltip", ConsolePlayer.Show());
            Open("Tafel1");
            Assert.Same(Boards[0], BoardPanel.currentWhiteboardObject);
            // While the panel is open, the board's browser window is moved under the panel's
            // screen.
            Assert.Same(BoardPanel.transform.Find("Screen"), Boards[0].browserWindow.parent);
            Assert.False(Room.Hud.Active);

            Do("click CloseButton");
            Assert.False(BoardPanel.Active);
            // Closing moves the window back to the board's world screen.
            Assert.Same(Boards[0].worldScreenTransform, Boards[0].browserWindow.parent);
            Assert.True(Room.Hud.Active);

            // Another user's change after closing: the board, no longer heard by the panel, shows it.
            MirrorPeers.Send(Peer("anna"), new WhiteboardMediaMessage { whiteboardName = "Tafel1", mediaId = Boards[2].mediaId });
            // The message carries the video board's media ID, so the first board becomes a video.
            Assert.True(Engine.RunUntil(() => Boards[0].loadedContentType == ContentType.Video, 5));
            Assert.True(Boards[0].videoController.activeSelf);
        }

        [Fact]
        public void EnteredAgainABoardHearsItsMediaOnceAndADestroyedBoardNoMore()
        {
            WhiteboardObject video = Boards[2], gone = Boards[4];
            // The handler count before leaving is the baseline for rejoining.
            int handlers = video.OnMediaContentChanged.GetInvocationList().Length;
            Do("click MenuButton");
            Do("click QuitButton");
            // One board is destroyed while the user is out of the room.
            UnityEngine.Object.Destroy(gone.gameObject);
            Engine.RunFor(0.1f);
            // Its count after destruction is that board's own baseline.
            int goneHandlers = gone.OnMediaContentChanged.GetInvocationList().Length;

            Join();
            // Rejoining adds no second handler to a board that was already heard.
            Assert.Equal(handlers, video.OnMediaContentChanged.GetInvocationList().Length);
            // The destroyed board gets no new handler.
            Assert.Equal(goneHandlers, gone.OnMediaContentChanged.GetInvocationList().Length);
        }

        [Fact]
        public void EachBoardShowsItsMediaByType()
        {
            // The board order fixes one board of each type.
            Assert.Equal(new[] { ContentType.Image, ContentType.Audio, ContentType.Video, ContentType.Document, ContentType.File },
                Boards.Select(b => b.loadedContentType));
            // The picture and the document's page load after their type is known.
            Image image = Boards[0].imageController.GetComponent<Image>();
            var pdf = Boards[3].pdfController.GetComponent<WebBrowserUIBasic>().browserClient;
            Assert.True(Engine.RunUntil(() => image.sprite != null && pdf.Url != null, 5));
            // A 64 × 48 texture shows that the board's picture file was decoded.
            Assert.Equal((64, 48), (image.sprite.texture.width, image.sprite.texture.height));
            Assert.True(Boards[0].imageController.activeSelf);
            // The document viewer opens the board's own content URL.
            Assert.Equal(Boards[3].contentUrl, pdf.Url);
            Assert.True(Boards[2].videoController.GetComponent<UnityEngine.Video.VideoPlayer>().isPlaying);
        }

        [Fact]
        public void AudioPlaysPausesAndStopsWithTheTimeline()
        {
            AudioSource audio = Boards[1].audioSource;
            // The timeline's progress width is read from the shared panel's media controls.
            RectTransform progress = BoardPanel.transform.Find("MediaControls/Timeline/Progress").GetComponent<RectTransform>();
            Open("Tafel2");
            // Waits for the audio clip to load after opening.
            Assert.True(Engine.RunUntil(() => audio.clip != null, 5));

            Do("click PlayPauseButton");
            Assert.True(audio.isPlaying);
            // Board audio plays in 2D, with a spatial blend of 0.
            Assert.Equal(0f, audio.spatialBlend);
            Engine.RunFor(0.5f);
            // After 0.5 s of play, the progress bar has grown to between 100 and 300 units wide.
            Assert.InRange(progress.sizeDelta.x, 100f, 300f);

            Do("click PlayPauseButton");
            Assert.False(audio.isPlaying);
            float paused = audio.time;
            Engine.RunFor(0.3f);
            // While paused, the playback time stays fixed across 0.3 s.
            Assert.Equal(paused, audio.time);

            Do("click StopButton");
            Assert.Equal(0f, audio.time);
            // Stop rewinds the time and empties the progress bar.
            Assert.Equal(0f, progress.sizeDelta.x);
        }

        [Fact]
        public void AnUploadIsStoredAndShownOnTheBoardForEveryone()
        {
            var peer = Peer("anna");
            string file = Path.Combine(folder, "aufgabe.txt");
            File.WriteAllText(file, "Aufgabe 5");
            Open("Tafel1");
            // Chooses the file through the pick command before uploading.
            Do("pick " + file);
            Do("click UploadButton");

            // The board's content URL switches to the file's media path on the server.
            Assert.True(Engine.RunUntil(() => Boards[0].contentUrl.EndsWith("/media/aufgabe.txt"), 5));
            Assert.Equal(ContentType.File, Boards[0].loadedContentType);
            // The newest entry in the server data file's media list is the upload.
            JObject item = (JObject)JObject.Parse(File.ReadAllText(ServerDataFile))["media"].Last;
            Assert.Equal("media/aufgabe.txt", (string)item["contentUrl"]);
            // The file's content is copied into the media folder next to the data file.
            Assert.Equal("Aufgabe 5", File.ReadAllText(Path.Combine(Path.GetDirectoryName(ServerDataFile), "media", "aufgabe.txt")));
            // The peer is told to show the new media ID on that board.
            Assert.Contains(MirrorPeers.Received(peer).OfType<WhiteboardMediaMessage>(), m => m.whiteboardName == "Tafel1" && m.mediaId == (int)item["id"]);
            Assert.Contains("Datei aufgabe.txt hochgeladen.", ConsolePlayer.Show());

            // The library's Dokumente tab lists it at once.
            Do("click CloseButton");
            AssetLibraryTests.Open("MaterialienDokumenteButton");
            // The library's document list holds the new ID within 5.
            Assert.True(Engine.RunUntil(() => DatabaseFileListUI.Instance.GetDatabaseFile((int)item["id"]) != null, 5));
        }

        [Fact]
        public void ADownloadWritesTheShownFileIntoThePickedFolder()
        {
            Open("Tafel1");
            // Picking a folder sets the download target.
            Do("pick " + folder);
            Do("click DownloadButton");

            Assert.True(Engine.RunUntil(() => File.Exists(Path.Combine(folder, "tafelbild.png")), 5));
            // The downloaded bytes equal the source image in the output's media folder, so the
            // file is written unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "media", "tafelbild.png")), File.ReadAllBytes(Path.Combine(folder, "tafelbild.png")));
            Assert.Contains("Datei gespeichert unter", ConsolePlayer.Show());
        }
    }
}
