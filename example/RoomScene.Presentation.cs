using Miveno.Chatbots.Presentation;
using Miveno.Chatbots.UI;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's presentation part: the networked session (a scene object of the room) and the
    /// panel every client shows, with its header, transcript, presenter-only input row and close
    /// row, as the panel prefab would hold them.
    /// </summary>
    public partial class RoomScene
    {
        public PresentationSession PresentationSession;
        public PresentationController Presentation;

        void BuildPresentation()
        {
            // Networked: disabled until the server starts, like the room's other scene objects.
            GameObject session = Node("PresentationSession", Root.transform);
            session.AddComponent<NetworkIdentity>();
            session.SetActive(false);
            PresentationSession = session.AddComponent<PresentationSession>();

            Presentation = Add<PresentationController>("Presentation", Canvas);
            GameObject panel = Node("PresentationPanel", Presentation.transform);
            Transform background = Add<Image>("Background", panel.transform).transform;
            Button close = Button("PresentationCloseButton", Node("Close Buttons", background).transform, "×");
            TextMeshProUGUI header = Text("PresentationTitle", background, "Präsentation");

            ScrollRect scroll = ChatScroll(background);
            Add<Scrollbar>("Scrollbar", scroll.transform);

            GameObject inputRow = Node("User Input", background);
            TMP_InputField input = Input("PresentationInput", inputRow.transform, "Frage an das Team stellen …");
            input.gameObject.AddComponent<Image>();
            Button send = Button("Send Button", inputRow.transform, "Senden");

            Set(Presentation, "panelRoot", panel);
            Set(Presentation, "transcript", panel.AddComponent<ChatTranscriptView>());
            Set(Presentation, "inputField", input);
            Set(Presentation, "sendButton", send);
            Set(Presentation, "closeButton", close);
            Set(Presentation, "inputRow", inputRow);
            Set(Presentation, "headerText", header);
            Set(Presentation, "contentArea", scroll.content);
            Set(Presentation, "scrollRect", scroll);
            // The chat window's bubble prefab.
            Set(Presentation, "chatMessagePrefab", Prefabs.Find("ChatMessage").gameObject);
        }
    }
}
