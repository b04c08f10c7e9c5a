using _Miveno;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.Chatbots;
using _Miveno.Scripts.Chatbots.Tts;
using KIAssistent;
using Miveno.MarkerBoard;
using Miveno.Chatbots.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's part for talking to an AI character: the chat, speech and connection services on
    /// the room's managers, the chat window (completing the one the text chat asks about), the
    /// credentials and interrupt windows, the mode picker, and the avatar's menu and gesture menu.
    /// </summary>
    public partial class RoomScene
    {
        /// <summary>The speech services' API key as the settings hold it (the stand-in takes any).</summary>
        const string SpeechKey = "sk-miveno-speech";

        public ChatbotConversationHandler Chatbot;
        public PRINOLORCredentialsUI Credentials;
        public PRINOLORInterruptConversationUI InterruptDialog;
        public ChatModePickerUI ModePicker;
        public AvatarMenuOptionsUI AvatarMenu;
        public AvatarAnimationsUI GestureMenu;
        /// <summary>The AI character standing at the marker board, whom its markers ask.</summary>
        public AssetLibraryObject Lumi;

        void BuildChatbots()
        {
            GameObject managers = Root.transform.Find("RoomManagers").gameObject;
            // The speech providers are on the same server stand-in as the backend.
            string server = Config.Instance.NetworkSettings.url;
            var tts = managers.AddComponent<TtsService>();
            Set(tts, "openAiBaseUrl", server);
            Set(tts, "openAiApiKey", SpeechKey);
            Set(tts, "elevenLabsBaseUrl", server);
            Set(tts, "elevenLabsApiKey", SpeechKey);
            var speechToText = managers.AddComponent<OpenAIAudioClient>();
            Set(speechToText, "baseUrl", server);
            Set(speechToText, "apiKey", SpeechKey);
            managers.AddComponent<PRINOLORConnectionManager>();
            // The chatbot settings asset, already pointed at the start's --server by the lobby's token check.
            Set(managers.AddComponent<KIAssistentClient>(), "config", Resources.Load<KIAssistentConfig>("KIAssistentConfig"));

            BuildChatWindow();
            BuildCredentials();
            BuildInterruptDialog();
            BuildModePicker();
            BuildAvatarMenus();
            BuildMarkers();
        }

        /// <summary>
        /// Lumi, the chatbot service's default character, placed in the scene beside the marker
        /// board (an instance of the library's avatar prefab with her own values), and the board's
        /// markers asking her about their topics.
        /// </summary>
        void BuildMarkers()
        {
            AssetLibraryObject avatar = LibraryPrefab("Lia").GetComponent<AssetLibraryObject>();
            Lumi = Object.Instantiate(avatar, new Vector3(8.5f, 0, -2.5f), Quaternion.Euler(0, -90, 0), Root.transform);
            Lumi.name = "Lumi";
            Set(Lumi, "characterId", "lumi");
            Set(Lumi, "displayName", "Lumi");
            Set(Lumi, "description", "Lernbegleiterin für alle Fächer.");
            Set(Lumi.GetComponent<AvatarConfiguration>(), "avatarName", "Lumi");

            Transform board = Root.transform.Find("Whiteboards/MarkerBoard");
            string[] topics = { "Photosynthese", "Brüche" };
            string[] prompts = { "Wie funktioniert die Photosynthese?", "Wie rechnet man mit Brüchen?" };
            for (int i = 0; i < topics.Length; i++)
            {
                GameObject marker = Thing("Marker" + topics[i], board, new Vector3(-0.1f, 0.4f - 0.5f * i, 0));
                marker.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.3f, 0.3f);
                new GameObject("Cap", typeof(MeshRenderer)).transform.SetParent(marker.transform, false);
                var ask = marker.AddComponent<WhiteboardMarker>();
                Set(ask, "target", Lumi);
                Set(ask, "hoverLabel", topics[i]);
                Set(ask, "prompt", prompts[i]);
            }
        }

        /// <summary>The chat window: transcript, input with send, finish, close and gesture buttons.</summary>
        void BuildChatWindow()
        {
            Chatbot = Canvas.Find("ChatbotConversation").GetComponent<ChatbotConversationHandler>();
            Transform background = Node("Background", Chatbot.transform).transform;
            ScrollRect scroll = ChatScroll(background);
            Set(Chatbot, "contentArea", scroll.content);
            Set(Chatbot, "messagePrefab", MessagePrefab());
            TMP_InputField input = Input("ChatbotInput", background, "");
            Set(Chatbot, "inputField", input);
            Set(Chatbot, "inputText", input.textComponent);
            Set(Chatbot, "sendButton", Button("ChatbotSendButton", background, "Senden"));
            Set(Chatbot, "finishConversationButton", Button("FinishConversationButton", background, "Gespräch beenden"));
            Set(Chatbot, "closeButtons", new[] { Button("ChatbotCloseButton", background, "Schließen") });
            Set(Chatbot, "animationsButton", Button("ChatbotGesturesButton", background, "Gesten"));
            var info = Chatbot.transform.Find("InfoMessage");
            info.SetParent(background, false);
            Set(Chatbot, "infoMessageText", info.GetComponent<TextMeshProUGUI>());
            Set(Chatbot, "ChatUI", TextChat.transform.Find("ChatContainer").gameObject);
            Set(Chatbot, "userOwnerName", "Du");
        }

        /// <summary>A chat bubble: its background with padding, the speaker and the text.</summary>
        GameObject MessagePrefab()
        {
            var bubble = Add<Image>("ChatMessage", Prefabs);
            bubble.gameObject.AddComponent<VerticalLayoutGroup>().padding = new RectOffset(12, 12, 8, 8);
            bubble.gameObject.AddComponent<Miveno.Chatbots.ChatbotMessage>();
            Text("MessageOwner", bubble.transform, "");
            Text("Message", bubble.transform, "");
            return bubble.gameObject;
        }

        /// <summary>The credentials window: the character id, its error, confirm, and the loading bars while connecting.</summary>
        void BuildCredentials()
        {
            Credentials = Add<PRINOLORCredentialsUI>("CredentialsWindow", Canvas);
            Transform container = Node("WindowContainer", Credentials.transform).transform;
            GameObject input = Node("CredentialsInput", container);
            Text("Header Text (TMP)", input.transform, "Mit einem KI-Charakter verbinden");
            Set(Credentials, "credentialsInput", input);
            Set(Credentials, "userIDInputField", Input("CharacterIdInput", input.transform, "Charakter-ID"));
            Set(Credentials, "userIDErrorText", Text("UserID error message text (TMP)", input.transform,
                "Verbindung nicht möglich: prüfe die Charakter-ID und deinen KI-Token.").gameObject);
            Set(Credentials, "confirmButton", Button("ConfirmCharacterButton", input.transform, "Verbinden"));
            GameObject loading = Node("LoadingScreen", container);
            Text("LoadingText", loading.transform, "Verbinde …");
            var bars = loading.AddComponent<AnimatedLoadingSymbols>();
            Set(bars, "oneLoadingBar", Node("OneBar", loading.transform));
            Set(bars, "twoLoadingBars", Node("TwoBars", loading.transform));
            Set(bars, "fullLoadingBars", Node("FullBars", loading.transform));
            Set(Credentials, "loadingScreen", loading);
            Set(Credentials, "animatedLoadingSymbols", bars);
            Set(Credentials, "closeButtons", new[] { Button("CredentialsCloseButton", Node("Close Buttons", container).transform, "Abbrechen") });
        }

        /// <summary>Asked when another character is clicked while one talks.</summary>
        void BuildInterruptDialog()
        {
            InterruptDialog = Add<PRINOLORInterruptConversationUI>("InterruptConversationWindow", Canvas);
            Text("Message", InterruptDialog.transform, "Du sprichst gerade mit einem anderen KI-Charakter. Das Gespräch beenden und neu beginnen?");
            Set(InterruptDialog, "interruptButton", Button("InterruptButton", InterruptDialog.transform, "Gespräch beenden"));
            Set(InterruptDialog, "continueButton", Button("ContinueButton", InterruptDialog.transform, "Weiter sprechen"));
            Set(InterruptDialog, "closeButtons", new[] { Button("InterruptCloseButton", InterruptDialog.transform, "×") });
        }

        void BuildModePicker()
        {
            ModePicker = Add<ChatModePickerUI>("ChatModePicker", Canvas);
            Set(ModePicker, "titleText", Text("ModePickerTitle", ModePicker.transform, ""));
            Set(ModePicker, "descriptionText", Text("ModePickerDescription", ModePicker.transform, ""));
            Set(ModePicker, "existingPresentationHint", Text("PresentationRunning", ModePicker.transform, "Eine Präsentation läuft bereits.").gameObject);
            Set(ModePicker, "localButton", Button("LocalChatButton", ModePicker.transform, "Allein sprechen"));
            Set(ModePicker, "presentationButton", Button("PresentationButton", ModePicker.transform, "Für alle präsentieren"));
            Set(ModePicker, "closeButton", Button("ModePickerCloseButton", ModePicker.transform, "Abbrechen"));
        }

        /// <summary>The avatar's menu (gestures or conversation) and the gesture menu with a button per gesture.</summary>
        void BuildAvatarMenus()
        {
            AvatarMenu = Add<AvatarMenuOptionsUI>("AvatarMenu", Canvas);
            Set(AvatarMenu, "animationsMenuButton", Button("AvatarGesturesButton", AvatarMenu.transform, "Gesten"));
            Set(AvatarMenu, "conversationMenuButton", Button("AvatarTalkButton", AvatarMenu.transform, "Gespräch"));
            Set(AvatarMenu, "closeButton", Button("AvatarMenuCloseButton", AvatarMenu.transform, "Schließen"));

            GestureMenu = Add<AvatarAnimationsUI>("GestureMenu", Canvas);
            Set(GestureMenu, "headerText", Text("GestureMenuHeader", GestureMenu.transform, ""));
            Set(GestureMenu, "closeButton", Button("GestureMenuCloseButton", GestureMenu.transform, "Schließen"));
            var content = Add<GridLayoutGroup>("Gestures", Node("Scroll View", GestureMenu.transform).transform);
            Set(GestureMenu, "contentArea", content.gameObject);
            Set(GestureMenu, "contentAreaLayout", content);
            Set(GestureMenu, "rect", (RectTransform)GestureMenu.transform);
            Set(GestureMenu, "scrollRect", (RectTransform)content.transform.parent);
            Set(GestureMenu, "buttonColor", new Color(0.30f, 0.80f, 0.66f, 1f));
            Set(GestureMenu, "animationButtonPrefab", Button("GestureButton", Prefabs, "").gameObject);
        }
    }
}
