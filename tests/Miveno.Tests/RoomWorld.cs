using System.Linq;
using System.Reflection;
using Miveno.Example;
using Mirror;
using UnityEngine;
using UnityStandIn;
using Vuplex.WebView;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>
    /// The room for tests: the server stand-in, the lobby and the room built by the example's scene
    /// code, signed in as the data file's professor and, unless a test asks otherwise, joined.
    /// </summary>
    public abstract class RoomWorld : TestWorld
    {
        protected LobbyScene Scene;

        /// <summary>The machine has the given microphones from the start.</summary>
        protected RoomWorld(bool join = true, params string[] microphones)
        {
            Microphone.SetDevices(microphones);
            Scene = SignIn();
            if (join)
            {
                Join();
            }
        }

        protected RoomScene Room => Scene.Room;

        /// <summary>The local player, once spawned.</summary>
        protected static GameObject Player => NetworkClient.localPlayer != null ? NetworkClient.localPlayer.gameObject : null;

        /// <summary>The main menu's start button: the player spawns and the HUD shows.</summary>
        protected void Join()
        {
            Do("click StartGameButton");
            Assert.True(Engine.RunUntil(() => Player != null && Room.Hud.Active, 5));
        }

        /// <summary>The room's browser panel of that index (0 is the first).</summary>
        protected static VuplexBrowserStartupStopper Panel(int i) => GameObject.Find(RoomScene.BrowserPrefixes[i] + "VuplexBrowserToBeShared").GetComponent<VuplexBrowserStartupStopper>();

        /// <summary>That panel's web view, while its browser is on.</summary>
        protected static IWebView WebView(int i) => Panel(i).LivePrefab.WebView;

        /// <summary>A console command, then the time a user takes; returns the command's report.</summary>
        protected static string Do(string command)
        {
            string report = ConsolePlayer.Execute(command);
            Engine.RunFor(0.3f);
            return report;
        }

        /// <summary>A command another user's client sends from this behaviour (of its player, or of a scene object).</summary>
        protected static void Command(NetworkBehaviour behaviour, string name, params object[] args)
        {
            behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(behaviour, args);
        }

        /// <summary>Another user's client joins and sends its name (the console's peer).</summary>
        protected static NetworkConnectionToClient Peer(string name)
        {
            Do("peer " + name);
            return MirrorPeers.All.Last();
        }
    }
}
