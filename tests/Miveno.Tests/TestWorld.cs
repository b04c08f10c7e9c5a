using System;
using System.IO;
using MivenoServers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;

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
            ServerDataFile = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "miveno-data-" + Guid.NewGuid().ToString("N"))).FullName, "data.json");
            File.WriteAllText(ServerDataFile, data.ToString());
            Server = new ServerStandIn(0, ServerDataFile) { RelayPort = 0 };
            Server.Start();
            return Server.Url;
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Server?.Dispose();
        }
    }
}
