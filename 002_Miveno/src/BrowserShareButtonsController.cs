/*
 * Toggles a start button and a stop button locally and raises a matching event for listeners;
 * nothing here is networked. Both buttons must be assigned before Start adds the click listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BrowserShareButtonsController : MonoBehaviour
{
    public Button startShareButton;
    public Button stopShareButton;

    public event EventHandler onStartSharing;
    public event EventHandler onStopSharing;

    void Start()
    {
        startShareButton.onClick.AddListener(StartSharing);
        stopShareButton.onClick.AddListener(StopSharing);
    }

    void StartSharing()
    {
        Debug.Log("Sharing started.");
        startShareButton.gameObject.SetActive(false);
        stopShareButton.gameObject.SetActive(true);
        // The buttons swap before the event fires, so listeners already see the new state.
        onStartSharing?.Invoke(this, EventArgs.Empty);
    }

    void StopSharing()
    {
        Debug.Log("Sharing stopped.");
        startShareButton.gameObject.SetActive(true);
        stopShareButton.gameObject.SetActive(false);
        onStopSharing?.Invoke(this, EventArgs.Empty);
    }
}
