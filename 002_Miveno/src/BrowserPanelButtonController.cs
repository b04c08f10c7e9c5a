using UnityEngine;

/// <summary>
/// On/off buttons of one browser panel (inside its CanvasWebViewPrefab). The switching is a later job.
/// </summary>
public class BrowserPanelButtonController : MonoBehaviour
{
    /// <summary>Shows the panel's buttons in the "browser on" state.</summary>
    public void HandleBrowserOnButtonVisual() { }

    /// <summary>Shows the panel's buttons in the "browser off" state.</summary>
    public void HandleBrowserOffButtonVisual() { }

    /// <summary>Turns the panel's browser on, as its on button does.</summary>
    public void OnBrowserOnButton() { }
}
