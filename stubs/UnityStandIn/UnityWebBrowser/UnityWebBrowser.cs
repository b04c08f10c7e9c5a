// Stand-in of VoltstroStudios UnityWebBrowser: client, client managers, engine/communication/input settings, resolution, input enums.
// No browser engine is started: Init connects the client on the next frame with a blank page texture, and what the
// client is told to load or send (URL, mouse, keys) is recorded.
using System;
using System.Collections.Generic;
using System.IO;
using UnityStandIn;
using UnityEngine;
using VoltstroStudios.UnityWebBrowser.Communication;
using VoltstroStudios.UnityWebBrowser.Core.Engines;
using VoltstroStudios.UnityWebBrowser.Shared;
using VoltstroStudios.UnityWebBrowser.Shared.Events;

namespace VoltstroStudios.UnityWebBrowser.Core
{
    /// <summary>The link to one browser engine process: settings, connection state, navigation and input.</summary>
    [Serializable]
    public partial class WebBrowserClient : IDisposable
    {
        public EngineConfiguration engine;

        public CommunicationLayer communicationLayer;

        /// <summary>The size of the browser's page, in pixels.</summary>
        public Shared.Resolution Resolution = new Shared.Resolution(1920, 1080);

        public WebBrowserClient()
        {
        }

        /// <summary>The flag's meaning is not used by the project; it is not kept.</summary>
        public WebBrowserClient(bool flag)
        {
        }

        /// <summary>Raised on the main thread when the engine has connected.</summary>
        public event Action OnClientConnected;

        public FileInfo CachePath { get; set; }

        public bool IsConnected { get; private set; }

        /// <summary>The page image (blank, of the resolution's size); null until connected.</summary>
        public Texture2D BrowserTexture { get; private set; }

        /// <summary>The URL last loaded.</summary>
        public string Url { get; private set; }

        /// <summary>The mouse and key input sent, oldest first, e.g. "click 256,256 Left Down" or "chars ab".</summary>
        public List<string> Sent { get; } = new List<string>();

        /// <summary>Starts the engine: the client connects on the next frame.</summary>
        public void Init()
        {
            Engine.Post(() =>
            {
                BrowserTexture = new Texture2D((int)Resolution.Width, (int)Resolution.Height);
                IsConnected = true;
                OnClientConnected?.Invoke();
            });
        }

        public void LoadUrl(string url)
        {
            Url = url;
        }

        public void SendMouseMove(Vector2 mousePos)
        {
            Sent.Add("move " + mousePos.x + "," + mousePos.y);
        }

        public void SendMouseClick(Vector2 mousePos, int clickCount, MouseClickType clickType, MouseEventType eventType)
        {
            Sent.Add("click " + mousePos.x + "," + mousePos.y + " " + clickType + " " + eventType);
        }

        public void SendMouseScroll(Vector2 mousePos, int mouseScroll)
        {
            Sent.Add("scroll " + mousePos.x + "," + mousePos.y + " " + mouseScroll);
        }

        public void SendKeyboardControls(WindowsKey[] keysDown, WindowsKey[] keysUp, char[] chars)
        {
            if (chars.Length > 0)
            {
                Sent.Add("chars " + new string(chars));
            }
        }

        public void Dispose()
        {
            IsConnected = false;
        }
    }

    /// <summary>A component that owns a browser client and starts it.</summary>
    public abstract partial class BaseUwbClientManager : MonoBehaviour
    {
        public WebBrowserClient browserClient = new WebBrowserClient();

        private void Start()
        {
            browserClient.Init();
        }

        private void OnDestroy()
        {
            browserClient?.Dispose();
        }
    }
}

namespace VoltstroStudios.UnityWebBrowser
{
    /// <summary>The basic UI client manager (a browser shown on a UI image).</summary>
    public partial class WebBrowserUIBasic : Core.BaseUwbClientManager
    {
    }
}

namespace VoltstroStudios.UnityWebBrowser.Core.Engines
{
    /// <summary>Which engine program to start.</summary>
    public partial class EngineConfiguration : ScriptableObject
    {
        public string engineAppName;
    }
}

namespace VoltstroStudios.UnityWebBrowser.Communication
{
    /// <summary>How the client talks to its engine.</summary>
    public abstract partial class CommunicationLayer : ScriptableObject
    {
    }

    /// <summary>Talks to the engine over TCP on two local ports.</summary>
    public partial class TCPCommunicationLayer : CommunicationLayer
    {
        public int inPort;

        public int outPort;
    }
}

namespace VoltstroStudios.UnityWebBrowser.Input
{
    /// <summary>Reads browser input through Unity's legacy Input class.</summary>
    public partial class WebBrowserOldInputHandler : ScriptableObject
    {
    }
}

namespace VoltstroStudios.UnityWebBrowser.Shared
{
    /// <summary>A browser's size in pixels.</summary>
    [Serializable]
    public struct Resolution
    {
        public uint Width;

        public uint Height;

        public Resolution(uint width, uint height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>Windows virtual key codes (the project sends none).</summary>
    public enum WindowsKey
    {
        None = 0
    }
}

namespace VoltstroStudios.UnityWebBrowser.Shared.Events
{
    public enum MouseClickType
    {
        Left,
        Right,
        Middle
    }

    public enum MouseEventType
    {
        Down,
        Up
    }
}
