using Miveno.Example;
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
    public class BrowserTests : TestWorld
    {
        private readonly GameObject browsers;

        public BrowserTests()
        {
            var room = new GameObject("Room");
            room.SetActive(false);
            browsers = RoomBrowsers.Build(room.transform, new GameObject("HUD"));
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.SetParent(room.transform);
            var player = new GameObject("Player");
            player.SetActive(false);
            player.AddComponent<NetworkIdentity>();
            player.AddComponent<BrowserShareController>();
            player.AddComponent<BrowserControlShare>();
            player.AddComponent<BrowserCanvasCameraAssigner>();
            room.AddComponent<NetworkManager>().playerPrefab = player;
            room.SetActive(true);
            NetworkManager.singleton.StartHost();
            Engine.RunFor(0.1f);
        }

        private static void Do(string command)
        {
            Assert.DoesNotContain("cannot", ConsolePlayer.Execute(command));
            Engine.RunFor(0.1f);
        }

        /// <summary>A command the peer's client sends from its own player object.</summary>
        private static void PeerCommand(NetworkBehaviour behaviour, string name, params object[] args)
        {
            behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(behaviour, args);
        }

        private static VuplexBrowserStartupStopper Panel(int i) => GameObject.Find(RoomBrowsers.Prefixes[i] + "VuplexBrowserToBeShared").GetComponent<VuplexBrowserStartupStopper>();

        private static string Url(int i) => Panel(i).LivePrefab.WebView.Url;

        [Fact]
        public void SwitchingAPanelOnMakesItsBrowserAndOffDisposesIt()
        {
            Assert.False(Panel(0).LivePrefab.gameObject.activeSelf);
            Do("click FirstBrowserOnButton");
            IWebView first = Panel(0).LivePrefab.WebView;
            Assert.Equal("https://courses.example/projects/Biografie/G1/", first.Url);
            Assert.False(GameObject.Find("FirstBrowserOnButton"));
            Assert.Null(Panel(1).LivePrefab.WebView);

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
            Do("click BrowserBackButton");
            Assert.Equal("https://example.org/a", Url(0));
            Do("click BrowserForwardButton");
            Assert.Equal("https://example.org/b", Url(0));
            Do("click BrowserBookmarkButton");
            Assert.Equal("https://classroom.school.example/download/mobile/", Url(0));
        }

        [Fact]
        public void OpenPanelsGetTheirCourseAgainAfterABlankPageAtStart()
        {
            Do("click SecBrowserOnButton");
            Do("type BrowserInputField https://example.org/");
            Do("click BrowserGoButton");
            Engine.RunFor(2f);
            Assert.Equal("about:blank", Url(1));
            Engine.RunFor(1f);
            Assert.Equal("https://courses.example/projects/Geografie/G1/", Url(1));
        }

        [Fact]
        public void UnityWebBrowserScreenShowsThePageOnItsMesh()
        {
            Engine.RunFor(0.1f);
            var screen = browsers.transform.Find("WebScreen");
            var client = screen.GetComponent<WebBrowserUIBasic>().browserClient;
            Assert.Equal("https://de.wikipedia.org", client.Url);
            Assert.Same(client.BrowserTexture, screen.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        }

        [Fact]
        public void TheSharersUrlAndScrollReachTheOthersLockedBrowser()
        {
            var sharer = MirrorPeers.Connect().identity.GetComponent<BrowserControlShare>();
            Engine.RunFor(1.2f);
            var view = (StandInWebView)GameObject.Find("VuplexBrowserToBeShared").GetComponentInChildren<CanvasWebViewPrefab>().WebView;

            PeerCommand(sharer, "CmdStartSharing");
            PeerCommand(sharer, "CmdUpdateUrl", "https://example.org/");
            PeerCommand(sharer, "CmdUpdateScroll", "scroll", 0f, 500f);
            Assert.Equal("https://example.org/", view.Url);
            Assert.Equal("window.scrollTo(0, 500);", view.ExecutedScripts[view.ExecutedScripts.Count - 1]);
            Assert.False(view.IsFocused);
            Assert.False(GameObject.Find("StartBrainstorminngButton"));

            PeerCommand(sharer, "CmdUpdateUrl", "streaming-assets://index.html");
            Assert.Equal("https://example.org/", view.Url);
            PeerCommand(sharer, "CmdStopSharing");
            Assert.True(view.IsFocused);
        }
    }
}
