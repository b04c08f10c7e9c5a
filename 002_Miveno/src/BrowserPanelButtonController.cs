using UnityEngine;
using Vuplex.WebView;

/// <summary>
/// On/off buttons of one browser panel. It sits inside the panel's CanvasWebViewPrefab, above its LoadURL
/// button; the buttons lie outside the prefab, so they stay visible while the browser is off.
/// </summary>
public class BrowserPanelButtonController : MonoBehaviour
{
    [SerializeField] private GameObject browserOnButton;
    [SerializeField] private GameObject browserOffButton;

    /// <summary>Shows the panel's buttons in the "browser on" state.</summary>
    public void HandleBrowserOnButtonVisual()
    {
        browserOnButton.SetActive(false);
        browserOffButton.SetActive(true);
    }

    /// <summary>Shows the panel's buttons in the "browser off" state.</summary>
    public void HandleBrowserOffButtonVisual()
    {
        browserOnButton.SetActive(true);
        browserOffButton.SetActive(false);
    }

    /// <summary>
    /// Turns the panel's browser on, as its on button does: the prefab (which creates its WebView once
    /// enabled) and its view.
    /// </summary>
    public void OnBrowserOnButton()
    {
        CanvasWebViewPrefab prefab = GetComponentInParent<CanvasWebViewPrefab>(true);
        prefab.enabled = true;
        prefab.GetComponentInChildren<CanvasPointerInputDetector>(true).gameObject.SetActive(true);
        HandleBrowserOnButtonVisual();
    }
}
