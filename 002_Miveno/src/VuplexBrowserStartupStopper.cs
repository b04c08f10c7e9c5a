/*
 * Lets a browser view be torn down and rebuilt. Awake finds the child CanvasWebViewPrefab,
 * deactivates it and keeps an inactive copy as a template. Deactivate disposes the WebView and
 * destroys the live object. Activate rebuilds a copy under the original parent when none is live,
 * then switches it on. Before any copying, the KeyboardManager singleton is read once through
 * reflection, guarded by a static flag.
 */
using System;
using System.Reflection;
using UnityEngine;
using Vuplex.WebView;

/// <summary>
/// Keeps a hidden template copy of the child Vuplex CanvasWebViewPrefab, so the browser can be
/// destroyed on Deactivate and rebuilt from the template on the next Activate.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class VuplexBrowserStartupStopper : MonoBehaviour
{
    public CanvasWebViewPrefab LivePrefab { get; private set; }

    GameObject template;
    Transform liveParent;
    string liveName;

    static bool keyboardManagerWarmed;

    /// <summary>
    /// The -1000 execution order places this Awake ahead of scripts that use the default order.
    /// </summary>
    void Awake()
    {
        // Warm up Vuplex's KeyboardManager singleton (through its Instance property)
        // before the Instantiate below.
        EnsureKeyboardManagerExists();

        CanvasWebViewPrefab live = GetComponentInChildren<CanvasWebViewPrefab>(true);
        if (live == null)
        {
            return;
        }

        LivePrefab = live;
        liveParent = live.transform.parent;
        liveName = live.gameObject.name;

        // Deactivated before copying, so the template and every later clone are created inactive
        // and their components do not start on creation.
        live.gameObject.SetActive(false);

        template = Instantiate(live.gameObject, transform);
        template.name = liveName + "__tpl";
        template.SetActive(false);
        // The template sits under this object, not under the live parent, and DontSave keeps it
        // out of the saved scene.
        template.hideFlags = HideFlags.DontSave;
    }

    static void EnsureKeyboardManagerExists()
    {
        if (keyboardManagerWarmed)
        {
            return;
        }

        // Set before the lookup, so a failed warm-up is not tried again.
        keyboardManagerWarmed = true;

        Type type = typeof(CanvasWebViewPrefab).Assembly.GetType("Vuplex.WebView.Internal.KeyboardManager");
        if (type == null)
        {
            Debug.LogWarning("[VuplexStartupStopper] KeyboardManager type not found via reflection");
            return;
        }

        PropertyInfo instanceProp = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
        if (instanceProp == null)
        {
            Debug.LogWarning("[VuplexStartupStopper] KeyboardManager.Instance property not found");
            return;
        }

        try
        {
            // Reading the static property with a null target runs its getter; the value is only
            // logged.
            object instance = instanceProp.GetValue(null);
            Debug.Log("[VuplexStartupStopper] KeyboardManager warmup: " + (instance != null
                ? "OK — " + instance.GetType().Name + " created"
                : "NULL (Vuplex bug — singleton refused to create)"));
        }
        catch (Exception e)
        {
            Debug.LogWarning("[VuplexStartupStopper] KeyboardManager warmup threw: " + e.Message);
        }
    }

    public CanvasWebViewPrefab Activate()
    {
        if (LivePrefab == null)
        {
            // After Deactivate the live reference is null, so a new copy is built; without a
            // template it stays null and null is returned.
            RebuildFromTemplate();
        }

        if (LivePrefab == null)
        {
            return null;
        }

        if (!LivePrefab.gameObject.activeSelf)
        {
            LivePrefab.gameObject.SetActive(true);
        }

        return LivePrefab;
    }

    public void Deactivate()
    {
        if (LivePrefab == null)
        {
            return;
        }

        if (LivePrefab.WebView != null && !LivePrefab.WebView.IsDisposed)
        {
            LivePrefab.WebView.Dispose();
        }

        Destroy(LivePrefab.gameObject);
        // Cleared at once, even though Destroy completes later, so the next Activate rebuilds from
        // the template.
        LivePrefab = null;
    }

    void RebuildFromTemplate()
    {
        if (template == null)
        {
            return;
        }

        GameObject clone = Instantiate(template, liveParent);
        clone.name = liveName;
        clone.SetActive(false);
        LivePrefab = clone.GetComponent<CanvasWebViewPrefab>();
    }

}
