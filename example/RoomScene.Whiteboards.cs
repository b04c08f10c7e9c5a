using System.Collections.Generic;
using _Miveno.Scripts.Whiteboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using VoltstroStudios.UnityWebBrowser;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    public partial class RoomScene
    {
        public WhiteboardScene Whiteboards;

        /// <summary>The whiteboards on the front wall; their panel is opened by PanelID.</summary>
        void BuildWhiteboards()
        {
            Whiteboards = WhiteboardScene.Build(Root.transform, Canvas);
            Panels.Add(Whiteboards.Panel);
        }
    }

    /// <summary>
    /// The room's whiteboards as the scene and the whiteboard prefab hold them: boards on the wall,
    /// each showing the server's media object of its mediaId, a marker board with its topic image,
    /// the whiteboard panel on the room's canvas and the controller.
    /// </summary>
    public class WhiteboardScene
    {
        public List<WhiteboardObject> Boards = new List<WhiteboardObject>();
        public WhiteboardUIPanel Panel;
        public WhiteboardController Controller;

        public static WhiteboardScene Build(Transform parent, Transform canvas)
        {
            var scene = new WhiteboardScene();
            GameObject root = new GameObject("Whiteboards");
            root.transform.SetParent(parent, false);
            scene.Controller = root.AddComponent<WhiteboardController>();
            // Media ids 1-5: the server's sample image, audio, video, PDF and text.
            for (int i = 1; i <= 5; i++)
            {
                scene.Boards.Add(BuildBoard("Tafel" + i, i, new Vector3(4f * i - 12f, 1.5f, -9.8f), root.transform));
            }
            BuildMarkerBoard(root.transform);
            scene.Panel = BuildPanel(canvas);
            return scene;
        }

        static WhiteboardObject BuildBoard(string name, int mediaId, Vector3 position, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.transform.localScale = new Vector3(3f, 2f, 0.1f);
            // The tag the planners' hover handlers leave to the object's own handler.
            go.tag = "Clickable";
            go.AddComponent<BoxCollider>();
            var board = go.AddComponent<WhiteboardObject>();
            board.mediaId = mediaId;
            board.audioSource = go.AddComponent<AudioSource>();
            board.audioSource.playOnAwake = false;
            board.audioSource.spatialBlend = 1f;

            Canvas screen = Add<Canvas>(name + "Screen", go.transform);
            screen.renderMode = RenderMode.WorldSpace;
            board.worldScreenTransform = (RectTransform)screen.transform;
            board.browserWindow = (RectTransform)Node("Content", screen.transform).transform;
            Transform tooltip = new GameObject("Tooltip").transform;
            tooltip.SetParent(go.transform, false);
            tooltip.localPosition = new Vector3(0f, 0.7f, 0f);
            Set(board, "tooltipTransform", tooltip);

            Transform content = board.browserWindow;
            board.imageController = Add<Image>("ImageController", content).gameObject;
            board.videoController = Add<VideoPlayer>("VideoController", content).gameObject;
            board.videoController.AddComponent<RawImage>();
            board.audioController = Node("AudioController", content);
            Text("Label", board.audioController.transform, "Audio");
            var playPause = Button("PlayPause", board.audioController.transform, "Abspielen / Pause").gameObject.AddComponent<PlayPauseButton>();
            playPause.playImage = Placeholder("Play");
            playPause.pauseImage = Placeholder("Pause");
            board.fileController = Node("FileController", content);
            Text("Label", board.fileController.transform, "Datei – zum Ansehen herunterladen");
            board.pdfController = Node("PdfController", content);
            var browser = board.pdfController.AddComponent<WebBrowserUIBasic>();
            foreach (GameObject controller in new[] { board.imageController, board.videoController, board.audioController, board.fileController, board.pdfController })
                controller.SetActive(false);

            go.AddComponent<WhiteboardImageRenderer>();
            go.AddComponent<WhiteboardAudioRenderer>();
            go.AddComponent<WhiteboardVideoRenderer>();
            Set(go.AddComponent<WhiteboardDocumentRenderer>(), "clientManager", browser);
            return board;
        }

        static void BuildMarkerBoard(Transform parent)
        {
            var go = new GameObject("MarkerBoard");
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3(9.8f, 1.5f, -4f);
            var markerBoard = go.AddComponent<MarkerBoard.MarkerBoard>();
            var surface = new GameObject("ImageSurface");
            surface.transform.SetParent(go.transform, false);
            Set(markerBoard, "imageSurface", surface.AddComponent<MeshRenderer>());
            Set(markerBoard, "boardImage", new Texture2D(4, 4) { name = "Thema" });
        }

        static WhiteboardUIPanel BuildPanel(Transform canvas)
        {
            var panel = Panel<WhiteboardUIPanel>("WhiteboardPanel", canvas, PanelID.WhiteboardPanel);
            Set(panel, "browserScreenParent", Node("Screen", panel.transform).transform);
            Set(panel, "closeButton", Button("CloseButton", panel.transform, "Schließen"));
            Set(panel, "uploadButton", Button("UploadButton", panel.transform, "Hochladen"));
            Set(panel, "downloadButton", Button("DownloadButton", panel.transform, "Herunterladen"));
            GameObject info = Add<Image>("InfoWindow", panel.transform).gameObject;
            Set(panel, "errorWindow", info);
            Set(panel, "errorText", Text("InfoText", info.transform, ""));

            GameObject controls = Node("MediaControls", panel.transform);
            Set(panel, "contentControls", controls);
            Button playPause = Button("PlayPauseButton", controls.transform, "Abspielen / Pause");
            Set(panel, "playPauseButton", playPause);
            Set(panel, "stopButton", Button("StopButton", controls.transform, "Stopp"));
            Image timeline = Add<Image>("Timeline", controls.transform);
            timeline.rectTransform.sizeDelta = new Vector2(400f, 8f);
            Set(panel, "timelineBackground", timeline);
            Set(panel, "timelineProgress", Add<Image>("Progress", timeline.transform));
            Set(panel, "loopToggle", WithLabel(Add<Toggle>("LoopToggle", controls.transform), "Wiederholen"));
            Set(panel, "playImage", Placeholder("Play"));
            Set(panel, "pauseImage", Placeholder("Pause"));
            controls.SetActive(false);
            return panel;
        }

        /// <summary>A blank icon of that name.</summary>
        static Sprite Placeholder(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.zero);
            sprite.name = name;
            return sprite;
        }
    }
}
