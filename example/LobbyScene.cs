/*
 * Builds the lobby in code as a scene file would hold it: a root kept inactive while managers, a
 * screen-space canvas and the login, main menu, options, about and version-update panels are
 * created, and their named fields are filled with Set, then activated. Build creates every part,
 * and the static helpers each return one panel with its children already attached. Order matters:
 * the room is built before the main menu, which takes the room's HUD; and the panel manager's
 * list, which joins the lobby's panels and the room's, is filled before activation.
 */
using System.Collections.Generic;
using _Miveno;
using _Miveno.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandIn;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The lobby scene as the scene file would hold it: managers, and a canvas with the panels
    /// the UIPanelManager opens. Built under an inactive root, then activated, so every Awake
    /// sees its serialized references, as on scene load.
    /// </summary>
    public partial class LobbyScene
    {
        /// <summary>
        /// Parent of everything built; it stays inactive until the end of Build.
        /// </summary>
        public GameObject Root;
        public UIPanelManager PanelManager;
        public UILoginPanel LoginPanel;
        public UIMainMenu MainMenu;
        public UIOptionsMenu OptionsMenu;
        public UIAboutApp AboutApp;
        public UIPanel VersionUpdatePanel;
        /// <summary>
        /// The room built into the lobby's canvas; its HUD goes to the main menu and its panels to
        /// the panel manager.
        /// </summary>
        public RoomScene Room;

        /// <summary>Builds and activates the lobby; serverUrl, when given, replaces the settings' url.</summary>
        public static LobbyScene Build(string serverUrl = null)
        {
            // Runs before any panel is built, registering the mixer groups under the names the
            // options menu later loads them by.
            RegisterPlaceholderAssets();
            // TrimEnd removes every trailing slash, so a url ending in "/" or "//" is stored
            // without them; with no serverUrl the configured url stays as it is.
            if (serverUrl != null)
                Config.Instance.NetworkSettings.url = serverUrl.TrimEnd('/');

            var scene = new LobbyScene();
            scene.Root = new GameObject("Lobby");
            scene.Root.SetActive(false);

            GameObject managers = new GameObject("Managers");
            managers.transform.SetParent(scene.Root.transform, false);
            managers.AddComponent<VersionCheckController>();
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<MainManager>();
            managers.AddComponent<UserSettingsController>();

            Canvas canvas = Add<Canvas>("LobbyCanvas", scene.Root.transform);
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.gameObject.AddComponent<CanvasScaler>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();

            scene.LoginPanel = BuildLoginPanel(canvas.transform);
            scene.OptionsMenu = BuildOptionsMenu(canvas.transform);
            // BuildTokens gets the serverUrl as passed, untrimmed and possibly null.
            scene.BuildTokens(managers, serverUrl);
            scene.AboutApp = BuildAboutApp(canvas.transform);
            // Must come before BuildMainMenu, which needs Room.Hud, and before the panel list,
            // which appends Room.Panels.
            scene.Room = RoomScene.Build(scene, canvas.transform);
            // Only the options and about panels are passed as the menu's own panels; the HUD is
            // passed separately.
            scene.MainMenu = BuildMainMenu(canvas.transform, new List<UIPanel> { scene.OptionsMenu, scene.AboutApp }, scene.Room.Hud);

            scene.VersionUpdatePanel = Panel<UIPanel>("VersionUpdateRequired", canvas.transform, PanelID.VersionUpdateRequired);
            Text("Message", scene.VersionUpdatePanel.transform,
                "Eine neue Version von Miveno ist verfügbar. Bitte aktualisiere die App, um fortzufahren.");

            // Added only after every panel exists, so its list can name them all.
            scene.PanelManager = managers.AddComponent<UIPanelManager>();
            scene.PanelManager.UIPanels = new List<UIPanel>
            {
                scene.LoginPanel, scene.MainMenu, scene.OptionsMenu, scene.AboutApp, scene.VersionUpdatePanel
            };
            // The room's panels follow the lobby's five, in the order the room lists them.
            scene.PanelManager.UIPanels.AddRange(scene.Room.Panels);
            scene.PanelManager.StartOnPanel = PanelID.LoginPanel;
            scene.BuildAvatarMenu(canvas.transform, managers);

            // Activating the root wakes every component of the lobby at once, all references
            // already set.
            scene.Root.SetActive(true);
            return scene;
        }

        static UILoginPanel BuildLoginPanel(Transform canvas)
        {
            // Username and code inputs sit under one RegisterFields node, which the panel gets as
            // registerFields; email, password and the buttons sit outside it.
            var panel = Panel<UILoginPanel>("LoginPanel", canvas, PanelID.LoginPanel);
            Text("Title", panel.transform, "Anmeldung");
            Set(panel, "emailInput", Input("Email", panel.transform, "E-Mail"));
            Set(panel, "passwordInput", Input("Password", panel.transform, "Passwort", true));
            GameObject register = Node("RegisterFields", panel.transform);
            Set(panel, "registerFields", register);
            Set(panel, "usernameInput", Input("Username", register.transform, "Benutzername"));
            Set(panel, "codeInput", Input("Code", register.transform, "Registrierungscode"));
            Set(panel, "loginButton", Button("LoginButton", panel.transform, "Anmelden"));
            Button switchMode = Button("SwitchModeButton", panel.transform, "Neues Konto");
            Set(panel, "switchModeButton", switchMode);
            // The switch button's own label, searched including inactive children, so the panel
            // can change its text.
            Set(panel, "switchModeText", switchMode.GetComponentInChildren<TextMeshProUGUI>(true));
            // Starts empty, so no error shows before the first attempt.
            Set(panel, "errorText", Text("Error", panel.transform, ""));
            return panel;
        }

        static UIMainMenu BuildMainMenu(Transform canvas, List<UIPanel> menuPanels, UIWindow hud)
        {
            var menu = Panel<UIMainMenu>("MainMenu", canvas, PanelID.MainMenu);
            // Start, close, disconnect and quit pass no panel ids, so their tint follows no panel;
            // avatar, options and about follow their one panel each.
            Set(menu, "startGameButton", MenuButton("StartGameButton", menu.transform, "Raum betreten"));
            Set(menu, "closeMenuButton", MenuButton("CloseMenuButton", menu.transform, "Schließen"));
            Set(menu, "avatarSelectionButton", MenuButton("AvatarButton", menu.transform, "Avatar", PanelID.AvatarPreview));
            Set(menu, "optionsButton", MenuButton("OptionsButton", menu.transform, "Optionen", PanelID.OptionsMenu));
            Set(menu, "legalNoticeButton", MenuButton("AboutButton", menu.transform, "Über Miveno", PanelID.AboutApp));
            Set(menu, "disconnectButton", MenuButton("DisconnectButton", menu.transform, "Abmelden"));
            Set(menu, "quitGameButton", MenuButton("QuitButton", menu.transform, "Beenden"));
            Set(menu, "GameplayHUDPanel", hud);
            Set(menu, "menuPanels", menuPanels);
            return menu;
        }

        /// <summary>A menu button whose icon, label and outline are tinted while its panels are open.</summary>
        static Button MenuButton(string name, Transform parent, string label, params PanelID[] panels)
        {
            // The params array is copied into a new list; with no ids the button gets an empty
            // list.
            Button button = Button(name, parent, label);
            var tint = button.gameObject.AddComponent<ColorButtonElements>();
            Set(tint, "buttonOutlineImage", Add<Image>("Outline", button.transform));
            Set(tint, "buttonIcon", Add<Image>("Icon", button.transform));
            Set(tint, "buttonText", button.GetComponentInChildren<TMP_Text>(true));
            Set(tint, "buttonPanelIDs", new List<PanelID>(panels));
            return button;
        }

        static UIOptionsMenu BuildOptionsMenu(Transform canvas)
        {
            var menu = Panel<UIOptionsMenu>("OptionsMenu", canvas, PanelID.OptionsMenu);
            Set(menu, "headerIcon", Add<Image>("HeaderIcon", menu.transform));
            Set(menu, "headerGUI", Text("Header", menu.transform, ""));
            Set(menu, "backButton", Button("BackButton", menu.transform, "Zurück"));
            // Four parallel arrays indexed together: entry i gives the tab's label, the menu field
            // its button fills, and the name prefix, so i = 1 makes "HotkeysTab" as hotkeyButton
            // and "HotkeysWindow" with WindowID 1.
            string[] titles = { "Einstellungen", "Tastenbelegung", "Steuerung", "KI-Schlüssel" };
            string[] buttons = { "settingsButton", "hotkeyButton", "controlButton", "bearerButton" };
            string[] names = { "Settings", "Hotkeys", "Control", "Bearer" };
            var windows = new List<UIMenuWindow>();
            for (int i = 0; i < titles.Length; i++)
            {
                Button tab = Button(names[i] + "Tab", menu.transform, titles[i]);
                Set(menu, buttons[i], tab);
                windows.Add(MenuWindow(names[i] + "Window", menu.transform, i, titles[i], tab));
            }
            Set(menu, "optionWindows", windows);

            // Window 0 is the settings window, which holds the volume sliders, toggles, warning
            // and dropdowns; window 1 gets the key list, window 2 the mouse sliders, and window 3
            // no controls here.
            Transform settings = windows[0].transform;
            Set(menu, "sfxVolumeSlider", LabelledSlider("SfxVolume", settings));
            Set(menu, "chatVolumeSlider", LabelledSlider("ChatVolume", settings));
            Set(menu, "fullscreenToggle", WithLabel(Add<Toggle>("Fullscreen", settings), "Vollbild"));
            Set(menu, "muteMicrophoneToggle", WithLabel(Add<Toggle>("MuteMicrophone", settings), "Mikrofon stumm"));
            Set(menu, "micUnavailableWarning", Text("MicUnavailable", settings, "Kein Mikrofon gefunden.").gameObject);
            Set(menu, "audioInputDropdown", Dropdown("AudioInput", settings));
            Set(menu, "audioOutputDropdown", Dropdown("AudioOutput", settings));
            Set(menu, "resolutionDropdown", Dropdown("Resolution", settings));
            // Both mixer groups are loaded by name from Resources and given to the menu as its sfx
            // and voice groups.
            Set(menu, "sfxMixer", Resources.Load<AudioMixerGroup>("SfxMixerGroup"));
            Set(menu, "voiceMixer", Resources.Load<AudioMixerGroup>("VoiceMixerGroup"));

            Text("Keys", windows[1].transform, "W A S D: laufen   V: sprechen   Enter: Chat   Esc: Menü");
            Set(menu, "mouseSensitivitySliderX", LabelledSlider("MouseSensitivityX", windows[2].transform));
            Set(menu, "mouseSensitivitySliderY", LabelledSlider("MouseSensitivityY", windows[2].transform));
            return menu;
        }

        static UIAboutApp BuildAboutApp(Transform canvas)
        {
            var about = Panel<UIAboutApp>("AboutApp", canvas, PanelID.AboutApp);
            Set(about, "headerGUI", Text("Header", about.transform, ""));
            // Same tab-and-window pattern as the options menu, with one content text per window
            // from the texts array.
            string[] titles = { "Allgemeine Informationen", "Datenschutz", "Impressum" };
            string[] buttons = { "generalInformationButton", "dataProtectionButton", "legalNoticeButton" };
            string[] names = { "General", "DataProtection", "LegalNotice" };
            string[] texts =
            {
                "Miveno ist ein virtueller 3D-Klassenraum für gemeinsames Lernen.",
                "Profil und Einstellungen werden auf dem Server der Einrichtung gespeichert.",
                "support@miveno.test"
            };
            var windows = new List<UIMenuWindow>();
            for (int i = 0; i < titles.Length; i++)
            {
                Button tab = Button(names[i] + "Tab", about.transform, titles[i]);
                Set(about, buttons[i], tab);
                UIMenuWindow window = MenuWindow(names[i] + "Window", about.transform, i, titles[i], tab);
                TextMeshProUGUI content = Text("Content", window.transform, texts[i]);
                windows.Add(window);
                // Only the third window (i = 2, the legal notice) gets a copy button, which copies
                // its content text.
                if (i == 2)
                {
                    var copy = window.gameObject.AddComponent<CopyToClipboard>();
                    Set(copy, "textfield", content);
                    Set(copy, "copyButton", Button("CopyButton", window.transform, "Kopieren"));
                }
            }
            Set(about, "aboutAppWindows", windows);
            // The close button is added after the windows, so it follows them among the panel's
            // children.
            Set(about, "closeButton", Button("CloseButton", about.transform, "Schließen"));
            return about;
        }

        /// <summary>
        /// The window's id is its tab index, and its tab text is the label inside the tab button,
        /// searched including inactive children.
        /// </summary>
        static UIMenuWindow MenuWindow(string name, Transform parent, int id, string title, Button tab)
        {
            var window = Add<UIMenuWindow>(name, parent);
            window.WindowID = id;
            window.WindowTitle = title;
            Set(window, "WindowTabText", tab.GetComponentInChildren<TextMeshProUGUI>(true));
            return window;
        }

        static Slider LabelledSlider(string name, Transform parent)
        {
            var slider = Add<Slider>(name, parent);
            // The SliderScript sits on the slider's own object and gets the slider and a child
            // "Value" text that starts empty.
            var label = slider.gameObject.AddComponent<SliderScript>();
            label.slider = slider;
            label.sliderText = Text("Value", slider.transform, "");
            return slider;
        }

        static TMP_Dropdown Dropdown(string name, Transform parent)
        {
            var dropdown = Add<TMP_Dropdown>(name, parent);
            // The caption is a child "Label" text, starting empty until options are chosen.
            dropdown.captionText = Text("Label", dropdown.transform, "");
            return dropdown;
        }

        /// <summary>Blank stand-ins of the art and mixer assets the settings refer to.</summary>
        static void RegisterPlaceholderAssets()
        {
            // Both mixer groups below belong to this one mixer.
            var mixer = new AudioMixer { name = "MainAudioMixer" };
            Assets.Register("MainAudioMixer", mixer);
            Assets.Register("VoiceMixerGroup", new AudioMixerGroup { name = "VoiceMixerGroup", audioMixer = mixer });
            Assets.Register("SfxMixerGroup", new AudioMixerGroup { name = "SfxMixerGroup", audioMixer = mixer });
        }
    }
}
