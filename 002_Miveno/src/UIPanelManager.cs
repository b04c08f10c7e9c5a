/*
 * Singleton that opens and closes UIPanels by PanelID in response to the OpenUIPanel and
 * CloseUIPanel events on EventHub. openPanels tracks what is shown, and UIOpen is true while it
 * holds any panel. At start it asks VersionCheckController for the server version and opens
 * StartOnPanel only if that equals Application.version, otherwise VersionUpdateRequired.
 */
using System.Collections;
using System.Collections.Generic;
using _Miveno.Scripts.UI;
using UnityEngine;

public class UIPanelManager : MonoBehaviour
{
    public static UIPanelManager Instance;

    public List<UIPanel> UIPanels;

    public List<UIPanel> openPanels = new List<UIPanel>();

    public bool UIOpen 
    {
        get
        {
            return openPanels.Count > 0;
        }
    }

    public PanelID StartOnPanel;

    private UIPanel lastOpenedPanel;

    private void Awake()
    {
        Instance = this;

        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, HandleOpenUIPanelEvent);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIPanel, HandleCloseUIPanelEvent);
    }

    void Start()
    {
        StartCoroutine(InitializeStartPanel());
    }

    IEnumerator InitializeStartPanel()
    {
        var versionCheck = VersionCheckController.Instance;
        // Stays false unless the callback runs and the two strings match exactly, so any other
        // outcome opens VersionUpdateRequired.
        bool isCurrentVersion = false;
        yield return versionCheck.GetServerVersionNumber((ServerConfig result) =>
        {
            isCurrentVersion = Application.version == result.version;
        });
        
        var startPanel = isCurrentVersion? StartOnPanel : PanelID.VersionUpdateRequired;
        // Yielding a plain value makes Unity resume on the next frame, before the panel opens.
        yield return startPanel;
        OpenPanel(startPanel);
    }

    private void HandleOpenUIPanelEvent(object args)
    {
        // The payload must be an OpenPanelEventArgs.
        OpenPanelEventArgs openArgs = (OpenPanelEventArgs)args;

        OpenPanel(openArgs.PanelID, openArgs.Parameter, openArgs.CloseOtherPanels);
    }

    private void HandleCloseUIPanelEvent(object args)
    {
        ClosePanelEventArgs closeArgs = (ClosePanelEventArgs)args;

        ClosePanel(closeArgs.PanelID, closeArgs.CloseOtherPanels);
    }

    private void OpenPanel(PanelID panelID, object parameter = null, bool closeAllOtherOpenPanels = true)
    {
        Debug.Log("Open Panel: " + panelID.ToString());
        
        foreach (UIPanel p in UIPanels)
        {
            // Each panel with the ID that isn't open yet is activated, so panels sharing an ID all
            // open.
            if (p.PanelID == panelID && !openPanels.Contains(p))
            {
                // The panel gets the one opened before it as previousPanel.
                p.Activate(lastOpenedPanel, parameter);
                lastOpenedPanel = p;
                openPanels.Add(p);
            }   
            else if (openPanels.Contains(p) & closeAllOtherOpenPanels)
            {
                // Reached by any open panel, the requested one too if it was already open,
                // whenever closeAllOtherOpenPanels is set.
                p.Deactivate();
                openPanels.Remove(p);
            }
        }
    }

    private void ClosePanel(PanelID panelID, bool closeAllOtherOpenPanels = true)
    {
        Debug.Log("Close Panel: " + panelID.ToString());

        foreach (UIPanel p in UIPanels)
        {
            // With closeAllOtherOpenPanels set, every open panel closes whatever its ID; otherwise
            // only those with panelID do.
            if (p.PanelID == panelID | closeAllOtherOpenPanels)
            {
                if (openPanels.Contains(p))
                {
                    p.Deactivate();
                    openPanels.Remove(p);
                }
            }
        }
    }
}
