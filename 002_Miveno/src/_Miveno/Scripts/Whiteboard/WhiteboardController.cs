/*
 * Keeps the room's whiteboards showing the same media file. When the local player spawns, every
 * whiteboard loads its media; an upload posts the picked file to the backend and sends a message
 * naming the board and the new media id, which the server relays to all clients so each one
 * updates and reloads that board. Message handlers are registered from network events, on the
 * server at start and on each client at connect. The open panel's board is captured in
 * currentWhiteboard when an upload or download starts and is read after the file dialog returns.
 */
using System.Collections;
using System.IO;
using _Miveno.Scripts.UniNet;
using Mirror;
using Newtonsoft.Json;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Networking;

namespace _Miveno.Scripts.Whiteboard
{
    /// <summary>
    /// Loads each whiteboard's media once the local player has joined, uploads a picked file to the
    /// server and shows it on the open whiteboard for everyone in the room, and downloads the shown
    /// file to a picked folder.
    /// </summary>
    public class WhiteboardController : MonoBehaviour
    {
        public static WhiteboardController Instance;

        [SerializeField] private Color successColor = new Color(0.2f, 0.6f, 0.3f);
        [SerializeField] private Color errorColor = new Color(0.75f, 0.2f, 0.2f);

        /// <summary>The board of the open whiteboard panel an upload or download is for.</summary>
        private WhiteboardObject currentWhiteboard;

        private void Awake()
        {
            Instance = this;
            // Subscribing in Awake means both events must fire after this object wakes to be seen.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.NetworkEvent, OnNetworkEvent);
        }

        private void OnLocalPlayerObjectSpawned(object obj)
        {
            // Runs once the local player exists, so every board in the scene loads its media at
            // that point.
            foreach (WhiteboardObject whiteboard in FindObjectsOfType<WhiteboardObject>())
                whiteboard.StartCoroutine(whiteboard.LoadMediaURL());
        }

        private void OnNetworkEvent(object args)
        {
            switch (((NetworkEventArgs)args).networkEventType)
            {
                case NetworkEventType.OnStartServer:
                    // The server only relays; the sender's own client also receives the message
                    // and updates its board through the same handler.
                    NetworkServer.RegisterHandler<WhiteboardMediaMessage>((conn, message) => NetworkServer.SendToAll(message));
                    break;
                case NetworkEventType.OnClientConnect:
                    NetworkClient.RegisterHandler<WhiteboardMediaMessage>(OnWhiteboardMediaMessage);
                    break;
            }
        }

        /// <summary>
        /// Boards are matched by GameObject name, so every board with that name takes the new media
        /// id.
        /// </summary>
        private void OnWhiteboardMediaMessage(WhiteboardMediaMessage message)
        {
            foreach (WhiteboardObject whiteboard in FindObjectsOfType<WhiteboardObject>())
            {
                if (whiteboard.name == message.whiteboardName)
                {
                    whiteboard.mediaId = message.mediaId;
                    whiteboard.StartCoroutine(whiteboard.LoadMediaURL());
                }
            }
        }

        public void UploadFile()
        {
            // Captured before the dialog opens; RemoveCurrentWhiteboard can clear it while the
            // dialog is up, which the check after the dialog honours.
            currentWhiteboard = WhiteboardUIPanel.Instance.currentWhiteboardObject;
            StartCoroutine(Upload());
        }

        private IEnumerator Upload()
        {
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, "Datei hochladen", "Hochladen");
            // A cancelled dialog or a closed panel ends the upload without a request.
            if (!FileBrowser.Success || currentWhiteboard == null)
                yield break;

            // Picking files with multiple selection off leaves the chosen path at index 0.
            string path = FileBrowser.Result[0];
            // The board's name is read now so the message still targets it if the panel closes
            // during the upload.
            string whiteboardName = currentWhiteboard.name;
            WWWForm form = new WWWForm();
            form.AddBinaryData("file", File.ReadAllBytes(path), Path.GetFileName(path));
            using (UnityWebRequest request = UnityWebRequest.Post(Config.Instance.NetworkSettings.url + "/api/media", form))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    ShowInfo("Hochladen fehlgeschlagen: " + request.error, errorColor);
                    yield break;
                }

                // The new item's @id is "/api/media/<id>".
                MediaObject media = JsonConvert.DeserializeObject<MediaObject>(request.downloadHandler.text);
                // The id is the last path segment of @id, so "/api/media/42" gives 42; a
                // non-numeric segment makes int.Parse throw.
                NetworkClient.Send(new WhiteboardMediaMessage { whiteboardName = whiteboardName, mediaId = int.Parse(Path.GetFileName(media.id)) });
                ShowInfo("Datei " + Path.GetFileName(path) + " hochgeladen.", successColor);
            }
        }

        public void DownloadFile()
        {
            currentWhiteboard = WhiteboardUIPanel.Instance.currentWhiteboardObject;
            // A board with no content URL has nothing to save, so no folder dialog opens.
            if (string.IsNullOrEmpty(currentWhiteboard.contentUrl))
            {
                ShowInfo("Diese Tafel zeigt keine Datei.", errorColor);
                return;
            }
            StartCoroutine(Download());
        }

        private IEnumerator Download()
        {
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Folders, false, null, null, "Zielordner wählen", "Speichern");
            if (!FileBrowser.Success || currentWhiteboard == null)
                yield break;

            // The saved file takes the last segment of the content URL as its name inside the
            // picked folder, and an existing file of that name is overwritten.
            string path = Path.Combine(FileBrowser.Result[0], Path.GetFileName(currentWhiteboard.contentUrl));
            using (UnityWebRequest request = UnityWebRequest.Get(currentWhiteboard.contentUrl))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    ShowInfo("Herunterladen fehlgeschlagen: " + request.error, errorColor);
                    yield break;
                }

                File.WriteAllBytes(path, request.downloadHandler.data);
                ShowInfo("Datei gespeichert unter " + path, successColor);
            }
        }

        private void ShowInfo(string message, Color color)
        {
            StartCoroutine(WhiteboardUIPanel.Instance.ToggleWhiteboardInfoPanel(message, color));
        }

        /// <summary>Called when the whiteboard panel closes: a dialog answered afterwards does nothing.</summary>
        public void RemoveCurrentWhiteboard()
        {
            currentWhiteboard = null;
        }
    }
}
