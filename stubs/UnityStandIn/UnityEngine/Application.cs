// Stand-in of Unity's UnityEngine.Application; version and product name come from 002_Miveno/ProjectSettings/PlayerSettings.json.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer,
        OSXPlayer,
        LinuxPlayer,
        WindowsEditor,
        OSXEditor,
        LinuxEditor
    }

    public static partial class Application
    {
        static string s_version, s_productName, s_persistent, s_cache;
        static bool s_quitting;

        public static bool isPlaying { get; set; } = true;
        public static bool isEditor => false;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string companyName => "Miveno";
        public static string dataPath => Path.Combine(Engine.ProjectRoot, "002_Miveno");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>Settable (tests); defaults to bundleVersion of PlayerSettings.json.</summary>
        public static string version
        {
            get { ReadSettings(); return s_version; }
            set { s_version = value; }
        }

        public static string productName
        {
            get { ReadSettings(); return s_productName; }
            set { s_productName = value; }
        }

        /// <summary>A folder under the system temp folder unless set.</summary>
        public static string persistentDataPath
        {
            get { return s_persistent ?? (s_persistent = MakeDir("persistent")); }
            // This setter has no counterpart in Unity, where persistentDataPath is read-only and
            // set by the platform.
            set { s_persistent = value; }
        }

        public static string temporaryCachePath
        {
            get { return s_cache ?? (s_cache = MakeDir("cache")); }
            set { s_cache = value; }
        }

        public static event Action quitting;

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            if (s_quitting)
            {
                return;
            }
            s_quitting = true;
            Debug.Log("Application.Quit(" + exitCode + ")");
            Engine.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
            Engine.QuitRequested = true;
            s_quitting = false;
        }

        /// <summary>
        /// Only logs the address here, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        static string MakeDir(string sub)
        {
            string d = Path.Combine(Path.GetTempPath(), "MivenoStandIn", sub);
            Directory.CreateDirectory(d);
            return d;
        }

        static void ReadSettings()
        {
            if (s_version != null && s_productName != null)
            {
                return;
            }
            string file = Path.Combine(dataPath, "ProjectSettings", "PlayerSettings.json");
            JObject o = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            s_version = s_version ?? (string)o["bundleVersion"] ?? "1.0.0";
            s_productName = s_productName ?? (string)o["productName"] ?? "Miveno";
        }
    }
}
