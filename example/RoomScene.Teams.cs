using _Miveno.Scripts.AssetLibrary;
using KIAssistent;
using Miveno.Chatbots.Team;
using Miveno.Chatbots.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's chatbot team part: the team client on the room's managers, the library's Teams
    /// tab with its row prefab and status line, and the team chat panel with its controller and
    /// transcript (the controller beside the panel, as it hides the panel in Awake).
    /// </summary>
    public partial class RoomScene
    {
        public TeamConversationController TeamChat;
        public Transform TeamChatPanel;

        void BuildTeams()
        {
            GameObject managers = Root.transform.Find("RoomManagers").gameObject;
            Set(managers.AddComponent<KITeamClient>(), "config", Resources.Load<KIAssistentConfig>("KIAssistentConfig"));
            BuildTeamTab();
            BuildTeamChat();
        }

        /// <summary>The Teams tab: a row per preset team (thumbnail, name, button); a roster member
        /// with no avatar of its own is played by the first character (Lia).</summary>
        void BuildTeamTab()
        {
            var ui = (AssetLibraryUIManager)AssetLibraryWindow;
            var tab = ui.gameObject.AddComponent<TeamTabController>();
            Set(tab, "contentArea", ui.transform.Find("Background/Scroll View/Viewport/DidaktikTeamsContent"));
            Set(tab, "fallbackAssetIndex", AssetCatalog.Entries.FindIndex(e => e.CharacterId != null));
            Set(tab, "statusText", Text("TeamStatus", ui.transform, ""));
            var row = Add<TeamEntryButton>("TeamEntry", Prefabs);
            Set(row, "thumbnail", Add<Image>("Thumbnail", row.transform));
            Set(row, "label", Text("Label", row.transform, ""));
            Set(row, "button", row.gameObject.AddComponent<Button>());
            Set(tab, "entryPrefab", row.gameObject);
            Set(ui, "teamTabController", tab);
        }

        /// <summary>The team chat panel: transcript, input with send, and close.</summary>
        void BuildTeamChat()
        {
            TeamChat = Add<TeamConversationController>("TeamConversation", Canvas);
            GameObject panel = Node("TeamChatPanel", Canvas);
            TeamChatPanel = panel.transform;
            Transform background = Node("Background", panel.transform).transform;
            Text("TeamChatTitle", background, "Team-Chat");
            ScrollRect scroll = ChatScroll(background);
            Set(TeamChat, "panelRoot", panel);
            Set(TeamChat, "contentArea", scroll.content);
            Set(TeamChat, "scrollRect", scroll);
            Set(TeamChat, "chatMessagePrefab", Prefabs.Find("ChatMessage").gameObject);
            Set(TeamChat, "inputField", Input("TeamChatInput", background, "Frage an das Team …"));
            Set(TeamChat, "sendButton", Button("TeamSendButton", background, "Senden"));
            Set(TeamChat, "closeButton", Button("TeamCloseButton", background, "Schließen"));
            Set(TeamChat, "transcript", TeamChat.gameObject.AddComponent<ChatTranscriptView>());
        }
    }
}
