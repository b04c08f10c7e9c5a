/*
 * An about-the-app panel that shows one of several UIMenuWindows at a time, chosen by WindowID,
 * with the header showing that window's title. Start wires the three tab buttons to IDs 0, 1 and 2
 * and hooks up the close button, then activates window 0 and deactivates the rest. Closing sends a
 * close event for the AboutApp panel, followed by open events for the main menu and the avatar
 * preview.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAboutApp : UIPanel
{
    [SerializeField] private List<UIMenuWindow> aboutAppWindows = new List<UIMenuWindow>();

    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI headerGUI;

    [Space]
    [SerializeField] private Button generalInformationButton;
    [SerializeField] private Button dataProtectionButton;
    [SerializeField] private Button legalNoticeButton;
    [SerializeField] private Button closeButton;

    /// <summary>
    /// Holds a WindowID, but ChangeOpenWindow uses it as an index into aboutAppWindows, so the
    /// window with ID n must sit at index n.
    /// </summary>
    private int activeWindowID;

    private void Start()
    {
        SetupButtons();
        InitiateWindows();
    }

    private void ChangeOpenWindow(int nextOpenWindow)
    {
        // If no window has the requested ID, the current window is still deactivated, nothing
        // opens and activeWindowID keeps its old value.
        aboutAppWindows[activeWindowID].Deactivate();
        foreach (UIMenuWindow window in aboutAppWindows)
        {
            if (window.WindowID == nextOpenWindow)
            {
                window.Activate();
                // A null title shows as an empty header.
                headerGUI.text = window.WindowTitle ?? "";
                activeWindowID = window.WindowID;
                return;
            }
        }
    }

    private void InitiateWindows()
    {
        foreach (UIMenuWindow window in aboutAppWindows)
        {
            // If no window has ID 0, every window starts hidden and activeWindowID stays 0.
            if (window.WindowID == 0)
            {
                window.Activate();
                headerGUI.text = window.WindowTitle ?? "";
                activeWindowID = window.WindowID;
            }
            else
            {
                window.Deactivate();
            }
        }
    }


    private void CloseThisUI()
    {
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIPanel, new ClosePanelEventArgs(PanelID.AboutApp, false));
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu, null, false));
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, null, false));
    }

    private void SetupButtons()
    {
        generalInformationButton.onClick.RemoveAllListeners();
        generalInformationButton.onClick.AddListener(() => ChangeOpenWindow(0));

        dataProtectionButton.onClick.RemoveAllListeners();
        dataProtectionButton.onClick.AddListener(() => ChangeOpenWindow(1));

        legalNoticeButton.onClick.RemoveAllListeners();
        legalNoticeButton.onClick.AddListener(() => ChangeOpenWindow(2));

        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(CloseThisUI);
    }
}
