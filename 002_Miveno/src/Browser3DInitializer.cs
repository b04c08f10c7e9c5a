using UnityEngine;
using VoltstroStudios.UnityWebBrowser;
using VoltstroStudios.UnityWebBrowser.Core;
using VoltstroStudios.UnityWebBrowser.Shared.Events;

public class Browser3DInitializer : MonoBehaviour
{
    [Header("Required")]
    public WebBrowserUIBasic webBrowserUI; // WebScreenUI component
    public MeshRenderer screenRenderer;    // Renderer of Plane

    private string startUrl = "https://de.wikipedia.org";

    private bool browserJustConnected = false;

    void Start()
    {
        if (webBrowserUI == null || screenRenderer == null)
        {
            Debug.LogError("Missing references!");
            // Disabling stops Update from running against missing references.
            enabled = false;
            return;
        }

        webBrowserUI.browserClient.OnClientConnected += OnBrowserConnected;
    }

    void Update()
    {
        // The connect event may fire off the main thread, so the work is deferred here; the flag
        // is cleared first so it runs once per connection.
        if (browserJustConnected)
        {
            browserJustConnected = false;
            Debug.Log("WebBrowser is ready (main thread)");

            // Apparently OnBrowserConnected gets invoked before the engine gets loaded
            // Because that's the case, call LoadUrl() here so it waits until the engine is ready
            webBrowserUI.browserClient.LoadUrl(startUrl);

            // This changes the shared material, so every renderer using it shows the browser
            // texture.
            var mat = screenRenderer.sharedMaterial;
            // Picks the texture slot the shader has, base map first, otherwise the main texture.
            if (mat.HasProperty("_BaseMap"))
            {
                mat.SetTexture("_BaseMap", webBrowserUI.browserClient.BrowserTexture);
            }
            else
            {
                mat.SetTexture("_MainTex", webBrowserUI.browserClient.BrowserTexture);
            }
        }
    }

    void OnBrowserConnected()
    {
        Debug.Log("Browser connected");
        browserJustConnected = true; // mark for main thread processing
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the browser client from calling back into a destroyed component.
        if (webBrowserUI != null)
            webBrowserUI.browserClient.OnClientConnected -= OnBrowserConnected;
    }
}
