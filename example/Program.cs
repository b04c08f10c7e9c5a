using System;
using System.IO;
using UnityEngine;
using UnityStandIn;

namespace Miveno.Example
{
    /// <summary>
    /// The start: does the Unity player's part. Builds the lobby, then runs frames while the
    /// console player reads the user's commands (type `help`).
    /// Options: --server URL (backend and chatbot service, default from the settings), --relay URL
    /// (the browser-stream relay, "wss://127.0.0.1:N/ws/", default from the settings), --prefs FILE
    /// (PlayerPrefs).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = null;
            string relay = null;
            string prefs = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length)
                    server = args[++i];
                else if (args[i] == "--relay" && i + 1 < args.Length)
                    relay = args[++i];
                else if (args[i] == "--prefs" && i + 1 < args.Length)
                    prefs = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Miveno.Example [--server URL] [--relay URL] [--prefs FILE]");
                    return 2;
                }
            }

            PlayerPrefs.FilePath = prefs;
            // The machine's microphone; it hears silence until the console's `mic <wav>` names a file.
            Microphone.SetDevices("Mikrofon");
            LobbyScene.Build(server);
            if (relay != null)
                Config.Instance.NetworkSettings.streamRelayUrl = relay;
            Console.WriteLine("Miveno läuft. Befehle: help");
            ConsolePlayer.Run(Console.In, Console.Out);
            PlayerPrefs.Save();
            return 0;
        }
    }
}
