/*
 * The main menu panel. Start wires each button to a handler, and most handlers dispatch
 * OpenUIPanel or CloseUIPanel events through the EventHub or call MainManager to host or leave the
 * room. Starting a game hosts, dispatches PanelID.None to hide the panels and swaps the start
 * button for a close-menu button; the local player despawn event swaps them back. The quit
 * button's label and action follow the same spawn state: with a player it leaves the room, and
 * without one it quits the application. Opening options, avatar selection or the about panel first
 * closes whichever menu panels are active.
 */
using System.Collections.Generic;
using _Miveno.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UIMainMenu : UIPanel
{
    [SerializeField] private Button startGameButton;
    [SerializeField] private Button closeMenuButton;
    [SerializeField] private Button avatarSelectionButton;
    [SerializeField] private Button optionsButton;
    [SerializeField] private Button disconnectButton;
    [SerializeField] private Button quitGameButton;
    [SerializeField] private Button legalNoticeButton;
    [SerializeField] private UIWindow GameplayHUDPanel;
    /// <summary>
    /// Panels to close before another menu panel opens; only those whose Active flag is set get a
    /// close event.
    /// </summary>
    [SerializeField] private List<UIPanel> menuPanels;

    /// <summary>
    /// Set by the spawn and despawn events, it decides whether the quit button leaves the room or
    /// quits the application.
    /// </summary>
    private bool localPlayerSpawned;

    private void Awake()
    {
        base.Awake();
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, HandleLocalPlayerSpawned);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, HandleLocalPlayerDespawned);
    }

    private void HandleLocalPlayerSpawned(object obj)
    {
        localPlayerSpawned = true;
        // GetComponentInChildren returns the first TMP_Text under the quit button, so its label
        // must be that first text.
        quitGameButton.GetComponentInChildren<TMP_Text>().text = "Raum verlassen";
    }

    private void HandleLocalPlayerDespawned(object obj)
    {
        localPlayerSpawned = false;
        quitGameButton.GetComponentInChildren<TMP_Text>().text = "Beenden";
        startGameButton.gameObject.SetActive(true);
        closeMenuButton.gameObject.SetActive(false);
    }

    private void Start()
    {
        SetupButtons();
        // Stays hidden until a game is started.
        closeMenuButton.gameObject.SetActive(false);
    }


    private void SetupButtons()
    {
        Debug.Log("Setup Buttons");
        startGameButton.onClick.RemoveAllListeners();
        startGameButton.onClick.AddListener(StartGame);

        closeMenuButton.onClick.RemoveAllListeners();
        closeMenuButton.onClick.AddListener(CloseMenuPanel);

        avatarSelectionButton.onClick.RemoveAllListeners();
        avatarSelectionButton.onClick.AddListener(OpenAvatarSelectionPanel);

        quitGameButton.onClick.RemoveAllListeners();
        quitGameButton.onClick.AddListener(QuitGame);

        optionsButton.onClick.RemoveAllListeners();
        optionsButton.onClick.AddListener(OpenOptionsPanel);

        legalNoticeButton.onClick.RemoveAllListeners();
        legalNoticeButton.onClick.AddListener(OpenAboutAppPanel);

        disconnectButton.onClick.RemoveAllListeners();
        disconnectButton.onClick.AddListener(DisconnectUser);

    }

    private void DisconnectUser()
    {
        MainManager.Instance.DisconnectGame();
        // Leaves the room first, then opens the login panel.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.LoginPanel, null, true));
    }

    private void CloseMenuPanel()
    {
        // PanelID.None hides the menu panels, and listening ColorButtonElements deselect on it;
        // the HUD is then shown.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.None, null, true));
        GameplayHUDPanel.Activate();
    }

    private void StartGame()
    {
        Debug.Log("Start Game called!");
        MainManager.Instance.JoinGame();
        // JoinGame runs before the panel event, so the host has been started by the time the menu
        // hides.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.None, null, true));
        startGameButton.gameObject.SetActive(false);
        closeMenuButton.gameObject.SetActive(true);
    }

    private void OpenOptionsPanel()
    {
        CloseMenuPanels();
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.OptionsMenu, null, false));
    }

    private void OpenAvatarSelectionPanel()
    {
        CloseMenuPanels();
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, null, false));
    }

    private void OpenAboutAppPanel()
    {
        CloseMenuPanels();
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AboutApp, null, false));
    }

    private void CloseMenuPanels()
    {
        foreach (UIPanel panel in menuPanels)
        {
            if (panel.Active)
            {
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIPanel, new ClosePanelEventArgs(panel.PanelID));
            }
        }
    }

    private void QuitGame()
    {
        if (localPlayerSpawned)
        {
            MainManager.Instance.DisconnectGame();
            // Clears the quit button's highlight here; its label changes later through the despawn
            // event.
            quitGameButton.GetComponent<ColorButtonElements>().Deselect();
        }
        else
        {
            // Application.Quit has no effect when running inside the Unity editor.
            Application.Quit();
        }

    }
}
