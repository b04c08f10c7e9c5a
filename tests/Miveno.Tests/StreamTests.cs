/*
 * Drives the room's shared-browser live stream end to end. The local user clicks buttons through
 * Do, peers act through Command, and a real WebSocket client on the relay checks what arrives.
 * Each test starts from the constructor's state: the relay setting points at the test server and
 * the clock is past the browsers' reset. Frames are counted on the relay by path, where "ws1"
 * carries the first panel's stream, so a test can prove that stopping really ends the flow and not
 * only changes the buttons. Peer commands are followed by a short wait so their effects reach the
 * local scene.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The browsers' live stream over the relay stand-in, as the users share, watch and stop it.</summary>
    public class StreamTests : RoomWorld
    {
        public StreamTests()
        {
            // Set before any user action, so the senders and the viewer page built later address
            // the test server's relay.
            Config.Instance.NetworkSettings.streamRelayUrl = Server.RelayUrl;
            // The course browsers are reset 3 s after the room starts; what the user does follows that.
            UnityStandIn.Engine.RunFor(3.1f);
        }

        /// <summary>The viewer page, handed the relay's address of the settings.</summary>
        private string ViewerPage => "streaming-assets://index.html?relay=" + Server.RelayUrl;

        /// <summary>
        /// Searches inactive children too, so a sender that was switched off by a stop is still
        /// found and its enabled flag can be checked.
        /// </summary>
        private static WebSocketTest Sender(int i) => Panel(i).LivePrefab.GetComponentInChildren<WebSocketTest>(true);

        /// <summary>The next whole message a viewer on the relay gets, while the frames run.</summary>
        private static byte[] Receive(ClientWebSocket viewer)
        {
            MemoryStream message = new MemoryStream();
            // A frame larger than this 64 KiB buffer arrives in several parts. For example, a 150
            // KiB JPEG takes at least three receives, and each part is appended to message.
            byte[] buffer = new byte[64 * 1024];
            WebSocketReceiveResult part;
            do
            {
                var receiving = viewer.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                // The receive completes only while the engine keeps stepping, because the sender
                // runs in frames. So the engine is run until the task finishes, with a bound of
                // 10, instead of blocking on the task.
                Assert.True(UnityStandIn.Engine.RunUntil(() => receiving.IsCompleted, 10));
                part = receiving.Result;
                message.Write(buffer, 0, part.Count);
            }
            while (!part.EndOfMessage);
            return message.ToArray();
        }

        [Fact]
        public void SharingAPanelSendsJpegFramesToTheRelaysViewersUntilTheSharerStops()
        {
            using var viewer = new ClientWebSocket();
            // Connects before sharing starts, so the first frame sent is among those this viewer
            // receives; the token is generated for the name viewer.
            viewer.ConnectAsync(new Uri(Server.RelayUrl + "ws1?token=" + JWTGenerator.GenerateToken("viewer")), CancellationToken.None).Wait();
            Do("click FirstBrowserOnButton");
            Do("click FirstBrowserShareButton");
            // LoadImage returns true only if the bytes decode as an image, so this proves the
            // message is one complete encoded frame.
            Assert.True(new Texture2D(1, 1).LoadImage(Receive(viewer)));
            Assert.True(GameObject.Find("FirstBrowserStopShareButton"));
            // While one panel is shared, the other panel offers no share button, so only one share
            // can run at a time.
            Assert.False(GameObject.Find("SecBrowserShareButton"));

            Do("click FirstBrowserStopShareButton");
            Assert.False(Sender(0).enabled);
            // Real time, not engine time: frames sent over the socket just before the stop may
            // still be landing on the relay, and they must be counted before the baseline is
            // taken.
            Thread.Sleep(200);
            long frames = Server.RelayedFrames("ws1");
            Do("wait 1");
            // A second of engine time with no new relayed frame shows that the stop ended the
            // stream, not only hid the button.
            Assert.Equal(frames, Server.RelayedFrames("ws1"));
            Assert.True(GameObject.Find("SecBrowserShareButton"));
        }

        [Fact]
        public void OthersWatchTheViewerPageWithoutAStopButtonAndGetTheirPageBack()
        {
            var anna = Peer("anna").identity.GetComponent<BrowserShareController>();
            // Runs the command as the peer's client would, sharing panel 0; null fills the
            // command's last parameter.
            Command(anna, "CmdStartSharing", 0, null);
            Do("wait 0.5");
            Assert.Equal(ViewerPage, WebView(0).Url);
            // The viewer page address points into streaming assets, so the page file must actually
            // exist there.
            Assert.True(File.Exists(Path.Combine(Application.streamingAssetsPath, "index.html")));
            Assert.False(GameObject.Find("FirstBrowserStopShareButton"));
            // While someone else shares that panel, the local user sees neither the stop button
            // nor the share button.
            Assert.False(GameObject.Find("FirstBrowserShareButton"));
            // One joining meanwhile, its share buttons hidden, hides them for everyone when it shares later.
            var ben = Peer("ben").identity.GetComponent<BrowserShareController>();

            Command(anna, "CmdStopSharing", 0, null);
            Do("wait 0.5");
            // Stopping gives the panel its own course page back.
            Assert.Equal("https://courses.example/projects/Biografie/G1/", WebView(0).Url);
            Assert.True(GameObject.Find("FirstBrowserShareButton"));
            Command(ben, "CmdStartSharing", 1, null);
            Do("wait 0.5");
            // A share by the later peer on panel 1 hides panel 0's share button locally, so the
            // one-share rule also holds for peers that joined while a share was running.
            Assert.False(GameObject.Find("FirstBrowserShareButton"));
        }

        [Fact]
        public void ProjectingTheStreamLoadsItsPageOnTheOtherPanelUntilTheStreamStops()
        {
            Do("click SecBrowserOnButton");
            Do("click FirstBrowserOnButton");
            Do("click FirstBrowserShareButton");
            Do("click ProjectOnto2");
            // Projection loads the stream page only after a delay, which is why the test waits 2.5
            // s.
            Do("wait 2.5");
            var destination = (StandInWebView)WebView(1);
            // The destination receives the stream page as HTML text, not as a URL. That page
            // connects to the first panel's relay path with a token.
            Assert.Contains(Server.RelayUrl + "ws1?token=", destination.Html);

            Do("click FirstBrowserStopShareButton");
            // Stopping the source clears the projected page and returns the destination to its own
            // course.
            Assert.Null(destination.Html);
            Assert.Equal("https://courses.example/projects/Geografie/G1/", destination.Url);

            // The destination shows its on button again, which shows its view again. Both panels' browsers
            // are made anew: the buttons find the new destination.
            Assert.StartsWith("clicked", Do("click SecBrowserOnButton"));
            Assert.True(Panel(1).LivePrefab.transform.Find("CanvasWebViewPrefabView").gameObject.activeInHierarchy);
            // Each on and off click must still succeed on the rebuilt browsers.
            foreach (string button in new[] { "SecBrowserOffButton", "SecBrowserOnButton", "FirstBrowserOffButton", "FirstBrowserOnButton" })
            {
                Assert.StartsWith("clicked", Do("click " + button));
            }
            Do("wait 0.5");
            // After the cycle, the first panel offers projecting again.
            Assert.True(Panel(0).LivePrefab.transform.Find("ProjectStream/ProjectOnto2").GetComponent<Button>().interactable);
        }

        [Fact]
        public void TheToolbarShowsTheViewerPageAndStreamsItsPanel()
        {
            Do("click FirstBrowserOnButton");
            Do("click BrowserAnsehenButton");
            Assert.Equal(ViewerPage, WebView(0).Url);
            // While the viewer page is shown, the toggle's icon changes to the eye sprite.
            Assert.Equal("eye", GameObject.Find("BrowserAnsehenButton").GetComponent<Image>().sprite.name);
            Do("click BrowserAnsehenButton");
            Assert.Equal("https://courses.example/projects/Biografie/G1/", WebView(0).Url);

            Do("click BrowserStreamButton");
            // The stream button starts the first panel's sender, and frames reaching the relay
            // prove it.
            Assert.True(UnityStandIn.Engine.RunUntil(() => Server.RelayedFrames("ws1") > 0, 10));
            Do("click BrowserStreamButton");
            Assert.False(Sender(0).enabled);
        }

        [Fact]
        public void TheBrainstormingBrowserStreamsFromItsSharerOnlyAndEveryoneGetsTheShareButtonBack()
        {
            // Searches inactive children, because the sender stays disabled until a share starts.
            var sender = GameObject.Find("VuplexBrowserToBeShared").GetComponentInChildren<WebSocketTest>(true);
            Do("click BrowserShareButton");
            Assert.True(sender.enabled);
            // Another user joining meanwhile leaves the sharer its stop button, and may share later.
            var anna = Peer("anna").identity.GetComponent<BrowserSharing>();
            Do("click BrowserStopShareButton");
            Assert.False(sender.enabled);
            Assert.True(GameObject.Find("BrowserShareButton"));

            IWebView viewer = GameObject.Find("VuplexStreamViewer").GetComponentInChildren<CanvasWebViewPrefab>().WebView;
            Command(anna, "CmdStartSharing");
            Do("wait 0.5");
            // A peer's share leaves the local sender off, so frames come only from the sharer's
            // client.
            Assert.False(sender.enabled);
            Assert.Equal(ViewerPage, viewer.Url);
            Assert.False(GameObject.Find("BrowserShareButton"));
            Command(anna, "CmdStopSharing");
            Do("wait 0.5");
            Assert.True(GameObject.Find("BrowserShareButton"));
            // After the peer stops, the viewer returns to its start page and takes focus again.
            Assert.Equal("https://www.google.com", viewer.Url);
            Assert.True(((StandInWebView)viewer).IsFocused);
        }
    }
}
