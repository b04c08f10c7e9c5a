using System;
using System.IO;
using Miveno.Example;
using MivenoServers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>
    /// A fresh engine world per test: empty scene, own PlayerPrefs file, and on request the
    /// server stand-in in-process on a free port with its own copy of the data file.
    /// </summary>
    public abstract class TestWorld : IDisposable
    {
        protected ServerStandIn Server;
        protected string ServerDataFile;

        protected TestWorld()
        {
            Engine.Reset();
            Debug.Quiet = true;
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "miveno-test-" + Guid.NewGuid().ToString("N") + ".json");
        }

        /// <summary>Starts the server stand-in; edit changes its data before it starts.</summary>
        protected string StartServer(Action<JObject> edit = null)
        {
            JObject data = JObject.Parse(File.ReadAllText(ServerStandIn.DefaultDataFile));
            data["version"] = Application.version;
            edit?.Invoke(data);
            // A folder of its own: uploads go to the "media" folder beside the data file.
            ServerDataFile = Path.Combine(TempFolder("miveno-data-"), "data.json");
            File.WriteAllText(ServerDataFile, data.ToString());
            Server = new ServerStandIn(0, ServerDataFile) { RelayPort = 0 };
            Server.Start();
            return Server.Url;
        }

        /// <summary>Starts the server and the lobby and signs in as the data file's professor.</summary>
        protected LobbyScene SignIn()
        {
            LobbyScene scene = LobbyScene.Build(StartServer());
            Assert.True(Engine.RunUntil(() => scene.LoginPanel.Active, 10));
            foreach (string command in new[] { "type Email lehrer@miveno.test", "type Password miveno", "click LoginButton" })
            {
                ConsolePlayer.Execute(command);
                Engine.RunFor(0.3f);
            }
            Assert.True(Engine.RunUntil(() => scene.MainMenu.Active, 10));
            return scene;
        }

        /// <summary>A new folder of its own under the temp folder.</summary>
        protected static string TempFolder(string prefix)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"))).FullName;
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Server?.Dispose();
        }
    }
}
