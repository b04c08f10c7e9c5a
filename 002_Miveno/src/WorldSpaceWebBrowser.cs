/*
 * Creates and starts a browser client in code, and when it connects, loads the start URL and shows
 * the browser texture on this object's material. Each frame after that, a camera ray under the
 * mouse that hits this object's collider is turned into a browser pixel position, which is sent as
 * move, click and scroll events. Clicking the screen gives it keyboard focus and tints it white;
 * clicking anything else removes focus and tints it gray. Typed characters are forwarded only
 * while focus is held, and the client is disposed with the component.
 */
using UnityEngine;
using VoltstroStudios.UnityWebBrowser.Core;
using VoltstroStudios.UnityWebBrowser.Core.Engines;
using VoltstroStudios.UnityWebBrowser.Communication;
using VoltstroStudios.UnityWebBrowser.Input;
using VoltstroStudios.UnityWebBrowser.Shared;
using VoltstroStudios.UnityWebBrowser.Shared.Events;

public class WorldSpaceWebBrowser : MonoBehaviour
{
    [Header("Screen")]
    public Renderer screenRenderer;

    [Header("Browser Settings")]
    public string startUrl = "https://www.wikipedia.org";
    /// <summary>
    /// Used both as the client's resolution and to map hit UVs to pixels, so one value keeps clicks
    /// aligned with the rendered page.
    /// </summary>
    public Vector2Int browserResolution = new Vector2Int(1024, 1024);

    WebBrowserClient browser;
    bool browserReady;
    bool hasKeyboardFocus;

    void Start()
    {
        var engineConfig = ScriptableObject.CreateInstance<EngineConfiguration>();
        engineConfig.engineAppName = "UnityWebBrowser.Engine.Cef";

        var comms = ScriptableObject.CreateInstance<TCPCommunicationLayer>();

        var inputHandler =
            ScriptableObject.CreateInstance<WebBrowserOldInputHandler>();

        browser = new WebBrowserClient(false)
        {
            engine = engineConfig,
            communicationLayer = comms,
            Resolution = new VoltstroStudios.UnityWebBrowser.Shared.Resolution((uint)browserResolution.x, (uint)browserResolution.y),
        };

        browser.OnClientConnected += OnBrowserReady;
        // A client built in code is started here; nothing else starts it.
        browser.Init();
    }

    void OnBrowserReady()
    {
        // Update ignores all input until this flag is set here.
        browserReady = true;
        Debug.Log("WebBrowser is ready!");

        browser.LoadUrl(startUrl);
        Debug.Log("Loaded URL");

        // Renderer.material gives this renderer its own material instance, so the texture and
        // focus tint touch only this screen.
        screenRenderer.material.mainTexture = browser.BrowserTexture;
        Debug.Log("Assigned texture to WebScreen");
    }

    void Update()
    {
        if (!browserReady) return;

        if (Input.GetMouseButtonDown(0))
        {
            // Clears focus when the ray misses or hits another object; HandleMouse runs afterwards
            // and sets focus again if this screen was the one clicked.
            if (!Physics.Raycast(
                    Camera.main.ScreenPointToRay(Input.mousePosition),
                    out var hit)
                || hit.collider.gameObject != gameObject)
            {
                hasKeyboardFocus = false;
                SetFocusVisual(false);
            }
        }

        HandleMouse();
        HandleKeyboard();
    }

    void HandleMouse()
    {
        if (!Physics.Raycast(
                Camera.main.ScreenPointToRay(Input.mousePosition),
                out var hit))
            return;

        if (hit.collider.gameObject != gameObject)
            return;

        // Unity fills textureCoord only for MeshCollider hits, so the screen needs a MeshCollider.
        Vector2 uv = hit.textureCoord;

        // Y is flipped because UV origin is bottom-left and browser pixels start top-left: uv
        // (0.25, 0.75) at 1024x1024 gives (256, 256).
        Vector2 pos = new Vector2(
            uv.x * browserResolution.x,
            (1f - uv.y) * browserResolution.y
        );

        browser.SendMouseMove(pos);

        if (Input.GetMouseButtonDown(0))
        {
            hasKeyboardFocus = true;
            SetFocusVisual(true);
            browser.SendMouseClick(
                pos, 1,
                MouseClickType.Left,
                MouseEventType.Down
            );
        }

        if (Input.GetMouseButtonUp(0))
        {
            browser.SendMouseClick(
                pos, 1,
                MouseClickType.Left,
                MouseEventType.Up
            );
        }

        float scroll = Input.mouseScrollDelta.y;
        if (Mathf.Abs(scroll) > 0.01f)
        {
            // A wheel delta of 1 is sent as 100.
            browser.SendMouseScroll(
                pos,
                Mathf.RoundToInt(scroll * 100f)
            );
        }
    }

    void HandleKeyboard()
    {
        if (!hasKeyboardFocus) return;

        var down =
            new System.Collections.Generic.List<WindowsKey>();
        var up =
            new System.Collections.Generic.List<WindowsKey>();
        var chars =
            new System.Collections.Generic.List<char>();

        // Holds only characters typed this frame, so most frames send empty arrays.
        string typed = Input.inputString;
        foreach (char c in typed)
            chars.Add(c);

        browser.SendKeyboardControls(
            down.ToArray(),
            up.ToArray(),
            chars.ToArray()
        );
    }

    void SetFocusVisual(bool focused)
    {
        screenRenderer.material.color =
            focused ? Color.white : Color.gray;
    }

    void OnDestroy()
    {
        // The null check covers a component destroyed before Start created the client.
        browser?.Dispose();
    }
}
