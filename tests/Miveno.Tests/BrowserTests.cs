/*
 * Exercises the room's in-world browsers: switchable shared panels with a toolbar and history, a
 * clearer that blanks and then reloads course pages, input capture that freezes walking, URL
 * relaying between clients, control sharing between users, and two standalone browser screens.
 * Each test starts 3.1 s into the room, after the course reset has happened. Panels are reached by
 * index through Panel and WebView. Remote users are simulated with Peer, and their commands are
 * sent as if they came from that peer's connection.
 */
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityStandIn;
using VoltstroStudios.UnityWebBrowser;
using Vuplex.WebView;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The room's browsers, driven through the console player as the user would.</summary>
    public class BrowserTests : RoomWorld
    {
        public BrowserTests()
        {
            // The course browsers are reset 3 s after the room starts; what the user does follows that.
            Engine.RunFor(3.1f);
        }

        /// <summary>
        /// Read afresh on each call, so after a panel is switched off and on again it returns the
        /// new view.
        /// </summary>
        private static string Url(int i) => WebView(i).Url;

        private Vector3 Position => Player.transform.position;

        [Fact]
        public void SwitchingAPanelOnMakesItsBrowserAndOffDisposesIt()
        {
            // Panel 0 starts off. Switching it on creates its view on the course page and hides
            // the on-button, while panel 1 stays without a view.
            Assert.False(Panel(0).LivePrefab.gameObject.activeSelf);
            Do("click FirstBrowserOnButton");
            IWebView first = Panel(0).LivePrefab.WebView;
            Assert.Equal("https://courses.example/projects/Biografie/G1/", first.Url);
            Assert.False(GameObject.Find("FirstBrowserOnButton"));
            Assert.Null(Panel(1).LivePrefab.WebView);

            // Switching off disposes the view and clears the live prefab; switching on again makes
            // a fresh view that is not disposed.
            Do("click FirstBrowserOffButton");
            Assert.True(first.IsDisposed);
            Assert.Null(Panel(0).LivePrefab);
            Do("click FirstBrowserOnButton");
            Assert.False(Panel(0).LivePrefab.WebView.IsDisposed);
        }

        [Fact]
        public void ToolbarGoBackAndForwardWalkThePanelsHistory()
        {
            Do("click FirstBrowserOnButton");
            Do("type BrowserInputField https://example.org/a");
            Do("click BrowserGoButton");
            Do("type BrowserInputField https://example.org/b");
            Do("click BrowserGoButton");
            Assert.Equal("https://example.org/b", Url(0));
            // Back and forward step between the two typed addresses; the bookmark button then
            // loads a fixed address.
            Do("click BrowserBackButton");
            Assert.Equal("https://example.org/a", Url(0));
            Do("click BrowserForwardButton");
            Assert.Equal("https://example.org/b", Url(0));
            Do("click BrowserBookmarkButton");
            Assert.Equal("https://classroom.school.example/download/mobile/", Url(0));
        }

        [Fact]
        public void OpenPanelsGetTheirCourseAgainAfterABlankPageWhenTheClearerStarts()
        {
            Do("click SecBrowserOnButton");
            Do("type BrowserInputField https://example.org/");
            Do("click BrowserGoButton");
            // The scene's clearer runs again, as it does when the room starts.
            Room.Browsers.GetComponent<VuplexCacheClearer>().StartCoroutine("ClearAndLoadBrowsers");
            // At 2.1 s the open second panel shows a blank page. One second later it is back on
            // its course page, and the typed address is gone.
            Engine.RunFor(2.1f);
            Assert.Equal("about:blank", Url(1));
            Engine.RunFor(1f);
            Assert.Equal("https://courses.example/projects/Geografie/G1/", Url(1));
        }

        [Fact]
        public void ClickingIntoAPanelBlocksWalkingAndCameraUntilAClickElsewhere()
        {
            Do("click FirstBrowserOnButton");
            // A click into the panel's view gives it input, after which W and scrolling change
            // neither the player's position nor the camera's zoom target.
            Do("click FirstVuplexBrowserToBeShared/CanvasWebViewPrefab/CanvasWebViewPrefabView");
            Vector3 start = Position;
            float zoom = SimplePlayerMovement.Instance.CameraRig.camTargetPos.z;
            Do("hold W");
            Do("scroll 1");
            Do("release W");
            Assert.Equal(start, Position);
            Assert.Equal(zoom, SimplePlayerMovement.Instance.CameraRig.camTargetPos.z);

            // A click on the floor takes input back, so W moves the player again.
            Do("click Floor");
            Do("hold W");
            Do("release W");
            Assert.NotEqual(start, Position);
        }

        [Fact]
        public void ACopiedHttpsUrlConfirmedLoadsIntoThatRoomsBrowserForEveryone()
        {
            Do("click FirstBrowserOnButton");
            Do("clip http://example.org/insecure");
            // An http address on the clipboard opens no dialog.
            Do("click LoadURL");
            Assert.False(GameObject.Find("LoadURLDialog"));

            // An address without a scheme is shown with https added, and the room canvas hides
            // while the dialog asks. Yes loads the page and shows the canvas again.
            Do("clip example.org/page");
            Do("click LoadURL");
            Assert.Contains("\"https://example.org/page\"", ConsolePlayer.Show());
            Assert.False(Room.Canvas.gameObject.activeSelf);
            Do("click YesButton");
            Assert.Equal("https://example.org/page", Url(0));
            Assert.True(Room.Canvas.gameObject.activeSelf);

            // Another user's client relays its URL to the room; a private one stays on that client.
            NetworkConnectionToClient peer = Peer("anna");
            // The relay carries an index and a private flag. A public https relay from a peer
            // reaches this client's panel.
            MirrorPeers.Command(peer, "CmdRelayLoadUrlToRoom", "https://example.org/anna", 1, false);
            Engine.RunFor(0.1f);
            Assert.Equal("https://example.org/anna", Url(0));
            // The server relays https addresses only, as the LoadURL button offers them.
            MirrorPeers.Command(peer, "CmdRelayLoadUrlToRoom", "http://example.org/insecure", 1, false);
            Engine.RunFor(0.1f);
            Assert.Equal("https://example.org/anna", Url(0));
            MirrorPeers.Command(peer, "CmdRelayLoadUrlToRoom", "https://example.org/private", 1, true);
            Engine.RunFor(0.1f);
            Assert.Equal("https://example.org/anna", Url(0));
            Do("clip https://example.org/mine");
            Do("click LoadURL");
            // A private load made on this client still changes its own panel, unlike a peer's
            // private relay.
            Do("click PrivateToggle");
            Do("click YesButton");
            Assert.Equal("https://example.org/mine", Url(0));
        }

        [Fact]
        public void TheSharersUrlAndScrollReachTheOthersLockedBrowser()
        {
            var view = (StandInWebView)GameObject.Find("VuplexBrowserToBeShared").GetComponentInChildren<CanvasWebViewPrefab>().WebView;
            Do("type VuplexBrowserToBeShared/CanvasWebViewPrefab/Toolbar/BrowserInputField https://example.org/notes");
            Do("click VuplexBrowserToBeShared/CanvasWebViewPrefab/Toolbar/BrowserGoButton");
            // Another user joining leaves the page browsed so far.
            var sharer = Peer("anna").identity.GetComponent<BrowserControlShare>();
            Engine.RunFor(1.5f);
            Assert.Equal("https://example.org/notes", view.Url);

            // While the peer shares, its URL and scroll reach this view as a page load and a
            // scrollTo script, and the view loses focus.
            Command(sharer, "CmdStartSharing");
            Command(sharer, "CmdUpdateUrl", "https://example.org/");
            Command(sharer, "CmdUpdateScroll", "scroll", 0f, 500f);
            // One joining meanwhile leaves the buttons as they are, and may share later.
            var later = Peer("ben").identity.GetComponent<BrowserControlShare>();
            Assert.Equal("https://example.org/", view.Url);
            Assert.Equal("window.scrollTo(0, 500);", view.ExecutedScripts[view.ExecutedScripts.Count - 1]);
            Assert.False(view.IsFocused);
            // The brainstorming start button stays hidden while sharing is on, even for a peer who
            // joined meanwhile.
            Assert.False(GameObject.Find("StartBrainstorminngButton"));

            // A streaming-assets address from the sharer is not applied, so the view keeps the
            // last https page.
            Command(sharer, "CmdUpdateUrl", "streaming-assets://index.html");
            Assert.Equal("https://example.org/", view.Url);
            Command(sharer, "CmdStopSharing");
            // Stopping the share gives focus back, and a later peer who starts sharing still
            // leaves the button hidden.
            Assert.True(view.IsFocused);
            Command(later, "CmdStartSharing");
            Assert.False(GameObject.Find("StartBrainstorminngButton"));
        }

        [Fact]
        public void UnityWebBrowserScreenShowsThePageOnItsMesh()
        {
            var screen = Room.Browsers.transform.Find("WebScreen");
            var client = screen.GetComponent<WebBrowserUIBasic>().browserClient;
            // The screen's client starts on its set address, and its texture is the mesh
            // material's main texture, so the page is drawn on the mesh.
            Assert.Equal("https://de.wikipedia.org", client.Url);
            Assert.Same(client.BrowserTexture, screen.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        }

        [Fact]
        public void WorldSpaceBrowserTakesMouseAndKeysOnceClicked()
        {
            var screen = Room.Browsers.transform.Find("WorldSpaceWebBrowser").GetComponent<WorldSpaceWebBrowser>();
            // The client is kept in a private field named browser, so reflection reads it.
            var client = (VoltstroStudios.UnityWebBrowser.Core.WebBrowserClient)typeof(WorldSpaceWebBrowser)
                .GetField("browser", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            Assert.Equal("https://www.wikipedia.org", client.Url);

            // Text typed before the first click must not reach the page; text typed after the
            // click does.
            Do("type WorldSpaceWebBrowser vorher");
            Do("click WorldSpaceWebBrowser");
            Do("type WorldSpaceWebBrowser hallo");
            // The click reaches the page as a down and an up at the same point.
            Assert.Contains("click 512,512 Left Down", client.Sent);
            // The screen's centre is the page's centre.
            Assert.Contains("click " + client.Resolution.Width / 2 + "," + client.Resolution.Height / 2 + " Left Down", client.Sent);
            Assert.Contains("click 512,512 Left Up", client.Sent);
            Assert.Contains("chars hallo", client.Sent);
            Assert.DoesNotContain("chars vorher", client.Sent);
            // The screen turns white when clicked, and a click on the floor turns it gray again.
            Assert.Equal(Color.white, screen.screenRenderer.material.color);

            Do("click Floor");
            Assert.Equal(Color.gray, screen.screenRenderer.material.color);
        }
    }
}
