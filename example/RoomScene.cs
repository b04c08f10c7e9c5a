using System.Collections.Generic;
using _Miveno.Scripts;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using _Miveno.Scripts.UniNet;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityStandIn;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's part of the one scene it shares with the lobby (the main menu holds the HUD): the
    /// classroom, the player and camera rig prefabs, the network manager, and on the lobby's canvas
    /// the HUD, the text chat and the tutorial. Each area adds its part in a file of its own (a
    /// partial of this class) with one call in Build; what the player prefab carries is added in
    /// BuildPlayerPrefab.
    /// </summary>
    public partial class RoomScene
    {
        public LobbyScene Lobby;
        /// <summary>The classroom: floor, chairs, the room's managers.</summary>
        public GameObject Root;
        /// <summary>The UI canvas shared with the lobby.</summary>
        public Transform Canvas;
        /// <summary>Inactive holder of the prefabs, as prefab assets are never in the scene.</summary>
        public Transform Prefabs;
        public GameObject PlayerPrefab;
        public GameObject CameraRigPrefab;
        public MivenoNetworkManager NetworkManager;
        public List<GameObject> Chairs = new List<GameObject>();
        public UIGameplayHUD Hud;
        public TextChatManager TextChat;
        public TutorialUIWindow Tutorial;
        public TutorialUIManager FirstLoginWindow;
        /// <summary>Windows the HUD's buttons open: the area that builds one sets it before BuildHud.</summary>
        public UIWindow AssetLibraryWindow, EmotePanelWindow, ScreenshotWindow;
        /// <summary>Panels an area builds (opened by PanelID); the lobby hands them to its panel manager.</summary>
        public List<UIPanel> Panels = new List<UIPanel>();

        /// <summary>Builds the room under the lobby's root; the lobby activates both together.</summary>
        public static RoomScene Build(LobbyScene lobby, Transform canvas)
        {
            var room = new RoomScene { Lobby = lobby, Canvas = canvas };
            room.Root = new GameObject("Room");
            room.Root.transform.SetParent(lobby.Root.transform, false);
            room.Prefabs = new GameObject("Prefabs").transform;
            room.Prefabs.SetParent(room.Root.transform, false);
            room.Prefabs.gameObject.SetActive(false);

            room.BuildClassroom();
            room.BuildPlayerPrefab();
            room.BuildManagers();
            // Each area's builder is called here, before the HUD that opens its windows.
            room.BuildTextChat();
            room.BuildTutorial();
            room.BuildWhiteboards();
            room.BuildScreenshot();
            room.BuildAssetLibrary();
            room.BuildChatbots();
            room.BuildSeating();
            room.BuildBrowsers();
            room.BuildFiles();
            room.BuildStream();
            room.BuildEmotes();
            room.BuildTeams();
            room.BuildPresentation();
            room.BuildColoring();
            room.BuildHud();
            room.BuildVoiceChat();
            TokenPrompt.Build(canvas);
            ConsolePlayer.Commands["peer"] = new ConsoleCommand("peer [name]               another user joins the room (and sends the name)", Peer);
            return room;
        }

        /// <summary>A floor and a row of chairs (tag Chair, seat "SitPosition") facing the start.</summary>
        void BuildClassroom()
        {
            GameObject floor = Thing("Floor", Root.transform, new Vector3(0, -0.05f, 0));
            floor.transform.localScale = new Vector3(20, 0.1f, 20);
            floor.AddComponent<BoxCollider>();

            for (int i = 0; i < 4; i++)
            {
                GameObject chair = Thing("Chair" + (i + 1), Root.transform, new Vector3(-3 + 2 * i, 0, 4));
                chair.transform.rotation = Quaternion.Euler(0, 180, 0);
                chair.tag = "Chair";
                var box = chair.AddComponent<BoxCollider>();
                box.center = new Vector3(0, 0.5f, 0);
                box.size = new Vector3(0.6f, 1, 0.6f);
                chair.AddComponent<ChairClickHandler>();
                Thing("SitPosition", chair.transform, Vector3.zero);
                Chairs.Add(chair);
            }
        }

        /// <summary>
        /// The player prefab the network manager spawns for each client. Its PlayerInput stays off
        /// until the local player starts; an area adds the components the player carries here.
        /// </summary>
        void BuildPlayerPrefab()
        {
            PlayerPrefab = Thing("Player", Prefabs, Vector3.zero);
            PlayerPrefab.AddComponent<NetworkIdentity>();
            var player = PlayerPrefab.AddComponent<PlayerComponent>();
            Canvas nameTag = Add<Canvas>("NameTag", PlayerPrefab.transform);
            nameTag.renderMode = RenderMode.WorldSpace;
            nameTag.transform.localPosition = new Vector3(0, 2.3f, 0);
            // Hidden until the mouse is over the player.
            nameTag.gameObject.AddComponent<CanvasGroup>().alpha = 0;
            player.usernameText = Text("Username", nameTag.transform, "");
            PlayerPrefab.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
            PlayerPrefab.AddComponent<MivenoNetworkAnimator>();
            PlayerPrefab.AddComponent<SitOnChair>();
            var movement = PlayerPrefab.AddComponent<SimplePlayerMovement>();
            movement.CameraRigPrefab = BuildCameraRigPrefab();
            var input = PlayerPrefab.AddComponent<PlayerInput>();
            input.enabled = false;
            AddInputActions(input, movement);
        }

        /// <summary>The camera rig: the root follows and turns with the player, the pivot tilts, the camera zooms.</summary>
        GameObject BuildCameraRigPrefab()
        {
            CameraRigPrefab = Thing("CameraRig", Prefabs, Vector3.zero);
            GameObject pivot = Thing("Pivot", CameraRigPrefab.transform, new Vector3(0, 1.6f, 0));
            GameObject cam = Thing("Main Camera", pivot.transform, new Vector3(0, 0, -4));
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var controller = CameraRigPrefab.AddComponent<CameraController>();
            controller.Cam = cam.transform;
            controller.Pivot = pivot.transform;
            return CameraRigPrefab;
        }

        /// <summary>
        /// The player's input actions and the handlers their events call, as the input asset and the
        /// PlayerInput's event list hold them: WASD, the mouse with the right button, Shift, the wheel.
        /// </summary>
        static void AddInputActions(PlayerInput input, SimplePlayerMovement movement)
        {
            var actions = new Dictionary<string, InputAction>
            {
                ["MovementInput"] = new InputAction("Move", () => new Vector2(Axis(KeyCode.D, KeyCode.A), Axis(KeyCode.W, KeyCode.S)).normalized),
                ["LookInput"] = new InputAction("Look", () => new Vector2(UnityEngine.Input.GetAxis("Mouse X"), UnityEngine.Input.GetAxis("Mouse Y"))),
                ["RightClick"] = new InputAction("RightClick", () => UnityEngine.Input.GetKey(KeyCode.Mouse1)),
                ["SetRunModifier"] = new InputAction("Run", () => UnityEngine.Input.GetKey(KeyCode.LeftShift)),
                ["CameraZoomInput"] = new InputAction("Zoom", () => UnityEngine.Input.mouseScrollDelta)
            };
            foreach (var action in actions)
            {
                input.actionEvents.Add(new PlayerInput.ActionEvent(action.Value, movement, action.Key));
            }
        }

        static float Axis(KeyCode positive, KeyCode negative)
        {
            return (UnityEngine.Input.GetKey(positive) ? 1 : 0) - (UnityEngine.Input.GetKey(negative) ? 1 : 0);
        }

        /// <summary>The network manager with the player prefab, the hotkeys, and the ray from the mouse.</summary>
        void BuildManagers()
        {
            GameObject managers = Thing("RoomManagers", Root.transform, Vector3.zero);
            NetworkManager = managers.AddComponent<MivenoNetworkManager>();
            NetworkManager.playerPrefab = PlayerPrefab;
            managers.AddComponent<HotkeyController>();
            managers.AddComponent<AssetLibraryRaycaster>().defaultLayerMask = LayerMask.GetMask("Default");
        }

        /// <summary>The console's `peer`: another user's client joins; its app sends the user's name and wears an avatar.</summary>
        static string Peer(string name)
        {
            NetworkConnectionToClient peer = MirrorPeers.Connect();
            if (peer == null)
            {
                return "peer: no room is running (start the game first)";
            }
            if (name.Length > 0)
            {
                MirrorPeers.Command(peer, "CmdSetUsername", name);
            }
            // Like a new user's app, it wears the default avatar.
            peer.identity.GetComponent<PlayerComponent>().avatarUrl = Miveno.UserAvatarManager.Instance.defaultAvatar;
            return "peer " + peer.connectionId + " joined: " + peer.identity.name;
        }

        /// <summary>
        /// The chat window: the lines received, fading after a while; Enter opens the input field.
        /// The chatbot conversation window is here as far as the chat asks whether it is open.
        /// </summary>
        void BuildTextChat()
        {
            TextChat = Add<TextChatManager>("TextChat", Canvas);
            GameObject container = Node("ChatContainer", TextChat.transform);
            // Bottom left, clear of the screen's centre where the mouse rests.
            var rect = (RectTransform)container.transform;
            rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
            rect.sizeDelta = new Vector2(500, 300);
            rect.anchoredPosition = new Vector2(20, 100);
            Set(TextChat, "chatContainer", container);
            Set(TextChat, "chatFieldCanvasGroup", container.AddComponent<CanvasGroup>());
            Set(TextChat, "chatText", Text("ChatText", container.transform, ""));
            var markField = Input("ChatMarkField", container.transform, "");
            markField.readOnly = true;
            Set(TextChat, "chatMarkField", markField);
            Set(TextChat, "inputField", Input("ChatInput", container.transform, "Nachricht eingeben..."));
            Button send = Button("SendButton", container.transform, "Senden");
            send.onClick.AddListener(TextChat.SendMessage);
            Set(TextChat, "sendButton", send);

            var chatbot = Add<ChatbotConversationHandler>("ChatbotConversation", Canvas);
            Set(chatbot, "infoMessage", Text("InfoMessage", chatbot.transform, "").gameObject);
        }

        /// <summary>The tutorial (HUD button, Esc) and the welcome shown at a user's first visit.</summary>
        void BuildTutorial()
        {
            Tutorial = Add<TutorialUIWindow>("Tutorial", Canvas);
            Text("Title", Tutorial.transform, "Anleitung");
            Text("Controls", Tutorial.transform, "W A S D: laufen   Umschalt: rennen   rechte Maustaste + Maus: umsehen   "
                + "Mausrad: zoomen   Klick auf einen Stuhl: hinsetzen   G: Emote-Rad   Enter: Chat   Esc: Fenster schließen");
            Set(Tutorial, "closeButtons", new[] { Button("TutorialCloseButton", Tutorial.transform, "Schließen") });

            FirstLoginWindow = Add<TutorialUIManager>("Welcome", Canvas);
            Text("Message", FirstLoginWindow.transform, "Willkommen bei Miveno! Die Anleitung öffnet sich über das Fragezeichen unten.");
            Button("WelcomeCloseButton", FirstLoginWindow.transform, "Los geht's").onClick.AddListener(FirstLoginWindow.ToggleTutorialWindow);
        }

        /// <summary>The HUD: a row of buttons (tag GameplayHUDButton), shown by the user's rights once the player spawns.</summary>
        void BuildHud()
        {
            Hud = Add<UIGameplayHUD>("GameplayHUD", Canvas);
            Set(Hud, "HUDcanvasGroup", Hud.GetComponent<CanvasGroup>());
            GameObject row = Node("PlayerInteractionButtons", Hud.transform);
            Set(Hud, "PlayerInteractionButtonsLayout", row);
            string[] fields = { "menuButton", "tutorialButton", "emoteButton", "screenshotButton", "assetLibraryButton", "microphoneButton", "announcementButton", "browserButton" };
            string[] names = { "Menu", "Tutorial", "Emote", "Screenshot", "AssetLibrary", "Microphone", "Announcement", "Browser" };
            string[] labels = { "Menü", "?", "Emotes", "Screenshot", "Bibliothek", "Mikrofon", "Durchsage", "Browser" };
            for (int i = 0; i < fields.Length; i++)
            {
                Button button = Button(names[i] + "Button", row.transform, labels[i]);
                button.gameObject.tag = "GameplayHUDButton";
                Set(Hud, fields[i], button);
            }
            Set(Hud, "microphoneImage", Add<Image>("Icon", row.transform.Find("MicrophoneButton")));
            Set(Hud, "announcementButtonImage", Add<Image>("Icon", row.transform.Find("AnnouncementButton")));
            Set(Hud, "defaultColor", Color.white);
            Set(Hud, "selectedColor", new Color(0.3f, 0.6f, 1f, 1f));
            Set(Hud, "highlightColor", new Color(0.85f, 0.92f, 1f, 1f));

            Set(Hud, "OptionsPanel", Lobby.OptionsMenu);
            Set(Hud, "TutorialWindow", Tutorial);
            Set(Hud, "FirstLoginWindow", FirstLoginWindow);
            Set(Hud, "AssetLibraryWindow", AssetLibraryWindow);
            Set(Hud, "EmotePanelWindow", EmotePanelWindow);
            Set(Hud, "ScreenshotWindow", ScreenshotWindow);
            Set(Hud, "BrowserWindow", Add<UIWindow>("BrowserWindow", Canvas));
        }

        /// <summary>A chat's "Scroll View" with its Viewport and the Content the messages go into.</summary>
        static ScrollRect ChatScroll(Transform parent)
        {
            var scroll = Add<ScrollRect>("Scroll View", parent);
            scroll.viewport = (RectTransform)Node("Viewport", scroll.transform).transform;
            scroll.content = (RectTransform)Node("Content", scroll.viewport).transform;
            return scroll;
        }

        static GameObject Thing(string name, Transform parent, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }
    }
}
