using System.Collections;
using UnityEngine;

/// <summary>
/// Handles both cookie clearing and URL loading for all Vuplex WebView instances.
/// Uses a two-phase approach:
/// 1. First clear all browsers
/// 2. Then load content on all browsers after a delay
/// </summary>
public class VuplexCacheClearer : MonoBehaviour
{
    // Target browser names in the scene
    private static readonly string[] browserNames = new string[]
    {
        "FirstVuplexBrowserToBeShared",
        "SecVuplexBrowserToBeShared",
        "ThirdVuplexBrowserToBeShared",
        "FourthVuplexBrowserToBeShared",
        "FifthVuplexBrowserToBeShared",
        "SixthVuplexBrowserToBeShared"
    };

    // URLs to be loaded on each browser, one per browser
    private static readonly string[] browserUrls = new string[]
    {
        "https://courses.example/projects/Biografie/G1/",
        "https://courses.example/projects/Geografie/G1/",
        "https://courses.example/projects/Geografie/G2/",
        "https://courses.example/projects/Geografie/G3/",
        "https://courses.example/projects/Geografie/G4/",
        "https://courses.example/projects/Geografie/G6/"
    };

    void Start()
    {
        StartCoroutine(ClearAndLoadBrowsers());
    }

    private IEnumerator ClearAndLoadBrowsers()
    {
        // Gives the scene time to create the browsers and their WebView instances before they are
        // looked up.
        yield return new WaitForSeconds(2.0f);

        // PHASE 1: Clear cookies and current pages on all browsers

        // First delete all cookies
        if (Vuplex.WebView.Web.CookieManager != null)
        {
            Vuplex.WebView.Web.CookieManager.DeleteCookies("https://courses.example");
            Debug.Log("[VuplexCacheClearer] Deleted cookies.");
        }

        // Clear each browser by loading about:blank
        for (int i = 0; i < browserNames.Length; i++)
        {
            GameObject browserContainer = GameObject.Find(browserNames[i]);
            if (browserContainer == null)
            {
                Debug.LogWarning($"[VuplexCacheClearer] {browserNames[i]} not found.");
                continue;
            }

            var prefab = browserContainer.GetComponentInChildren<Vuplex.WebView.CanvasWebViewPrefab>();
            // A browser whose WebView is not yet set up is skipped in both phases and never gets
            // its course page.
            if (prefab != null && prefab.WebView != null)
            {
                // Load blank page to clear current state
                prefab.WebView.LoadUrl("about:blank");
                Debug.Log($"[VuplexCacheClearer] Cleared {browserNames[i]}");
            }
        }

        // PHASE 2: Load content after all browsers are cleared

        // Small wait to ensure browsers are ready for new content
        yield return new WaitForSeconds(1.0f);

        // Now load URLs on each browser
        for (int i = 0; i < browserNames.Length; i++)
        {
            // Each browser is found again by name, so browsers missing in phase 1 are skipped here
            // without a second warning.
            GameObject browserContainer = GameObject.Find(browserNames[i]);
            if (browserContainer == null) continue;

            var prefab = browserContainer.GetComponentInChildren<Vuplex.WebView.CanvasWebViewPrefab>();
            if (prefab != null && prefab.WebView != null)
            {
                prefab.WebView.LoadUrl(browserUrls[i]);
                Debug.Log($"[VuplexCacheClearer] Loaded {browserUrls[i]} on {browserNames[i]}");
            }
        }
    }
}
