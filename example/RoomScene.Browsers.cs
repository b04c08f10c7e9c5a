/*
 * Builds the room's browser setup under one networked root object that starts inactive. A single
 * LoadURL confirmation dialog is created first, because each of the six course panels' LoadURL
 * components is then pointed at that same dialog. For each course panel, BrowserPrefab creates the
 * Vuplex view and its disabled streaming component, and Toolbar then looks that component up, so
 * Toolbar must run after it. The brainstorming panel and the two mesh screens follow. The instance
 * method keeps the returned root and adds the per-player browser components to PlayerPrefab.
 */
using Mirror;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using VoltstroStudios.UnityWebBrowser;
using Vuplex.WebView;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's web browsers as the scene and the panel prefab would hold them: six course panels switched on
    /// and off per user (each with its toolbar, number, on/off buttons, the on button also wired to the panel's
    /// BrowserPanelButtonController in the inspector, and LoadURL button), the confirm dialog of
    /// LoadURL, the brainstorming browser whose URL and scroll are mirrored, and two UnityWebBrowser screens.
    /// </summary>
    public partial class RoomScene
    {
        /// <summary>
        /// BrowserPrefixes and Courses are paired by index. The loop runs over
        /// BrowserPrefixes.Length, so Courses needs at least that many entries or indexing it
        /// throws.
        /// </summary>
        public static readonly string[] BrowserPrefixes = { "First", "Sec", "Third", "Fourth", "Fifth", "Sixth" };
        static readonly string[] Courses = { "Biografie/G1", "Geografie/G1", "Geografie/G2", "Geografie/G3", "Geografie/G4", "Geografie/G6" };
        public GameObject Browsers;

        /// <summary>The browsers along the front wall; each player carries the parts that switch, mirror and block them.</summary>
        void BuildBrowsers()
        {
            // Keeps the root so other parts of the room can reach the built browsers.
            Browsers = BuildBrowsers(Root.transform, Canvas.gameObject);
            PlayerPrefab.AddComponent<BrowserShareController>();
            PlayerPrefab.AddComponent<BrowserControlShare>();
            PlayerPrefab.AddComponent<BrowserCanvasCameraAssigner>();
        }

        /// <summary>Builds the browsers under parent; mainUICanvas is the UI the LoadURL dialog hides while it is open.</summary>
        public static GameObject BuildBrowsers(Transform parent, GameObject mainUICanvas)
        {
            // A scene object of the room (LoadURLforAll is networked): disabled until the server starts.
            GameObject root = Node("Browsers", parent);
            root.AddComponent<NetworkIdentity>();
            root.SetActive(false);
            root.AddComponent<VuplexCacheClearer>();

            // A sorting order of 10 draws the dialog canvas above canvases with a lower order. The
            // dialog is built once and shared by every panel's LoadURL button.
            Canvas dialogCanvas = Add<Canvas>("BrowserDialogCanvas", root.transform);
            dialogCanvas.sortingOrder = 10;
            GameObject dialog = Node("LoadURLDialog", dialogCanvas.transform);
            Text("Title", dialog.transform, "Diese Seite im Browser des Raums laden?");
            TextMeshProUGUI url = Text("Url", dialog.transform, "");
            // The toggle's Image "Border" child is handed to each LoadURL below. The toggle's
            // target graphic is handed over as its background.
            Toggle toggle = WithLabel(Add<Toggle>("PrivateToggle", dialog.transform), "Nur für mich");
            Image border = Add<Image>("Border", toggle.transform);
            Button yes = Button("YesButton", dialog.transform, "Ja");
            Button no = Button("NoButton", dialog.transform, "Nein");
            // The dialog starts hidden, and its Url text starts empty.
            dialog.SetActive(false);

            for (int i = 0; i < BrowserPrefixes.Length; i++)
            {
                Transform panel = Add<Canvas>(BrowserPrefixes[i] + "VuplexBrowserToBeShared", root.transform).transform;
                // Panels sit 3 units apart along x at z = 9.5. For example, i = 0 gives x = -7.5
                // and i = 5 gives x = 7.5, so the row is centred on 0.
                panel.localPosition = new Vector3(-7.5f + 3 * i, 2, 9.5f);
                panel.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                panel.gameObject.AddComponent<GraphicRaycaster>();
                panel.gameObject.AddComponent<VuplexBrowserStartupStopper>();
                Button on = Button(BrowserPrefixes[i] + "BrowserOnButton", panel, "Browser an");
                Button off = Button(BrowserPrefixes[i] + "BrowserOffButton", panel, "Browser aus");
                // Only the on button shows at first. Both buttons are given to the panel's
                // BrowserPanelButtonController below.
                off.gameObject.SetActive(false);

                CanvasWebViewPrefab prefab = BrowserPrefab(panel, "https://courses.example/projects/" + Courses[i] + "/");
                // The index number is 1-based, running from 1 to 6, and matches the number text
                // shown on the panel.
                prefab.gameObject.AddComponent<VuplexGroupInfo>().canvasIndexNumber = i + 1;
                Set(Add<NumberOnPanelController>("NumberOnPanel", prefab.transform), "vuplexNumberText",
                    Text("Number", prefab.transform, (i + 1).ToString()));
                Toolbar(prefab);

                var buttons = Add<BrowserPanelButtonController>("PanelButtons", prefab.transform);
                Set(buttons, "browserOnButton", on.gameObject);
                Set(buttons, "browserOffButton", off.gameObject);
                // AddPersistentListener is an editor API. It stores the call in the button's
                // serialized onClick, so the wiring persists when the object is saved.
                UnityEventTools.AddPersistentListener(on.onClick, buttons.OnBrowserOnButton);
                // The LoadURL button is parented under the PanelButtons object, and its
                // LoadURLforAll gets every dialog part built above.
                var load = Button("LoadURL", buttons.transform, "URL für alle laden").gameObject.AddComponent<LoadURLforAll>();
                load.confirmationDialog = dialog;
                load.mainUICanvas = mainUICanvas;
                load.confirmationDialogText = url;
                load.confirmationYesButton = yes;
                load.confirmationNoButton = no;
                load.TogglePrivateBrowserURLShareButton = toggle;
                // The explicit cast requires the toggle's target graphic to be an Image, or null.
                load.background = (Image)toggle.targetGraphic;
                load.border = border;
            }

            // The brainstorming panel's name has no prefix, and it starts with an empty URL. It
            // gets no toolbar and no group index.
            Transform brainstorming = Add<Canvas>("VuplexBrowserToBeShared", root.transform).transform;
            brainstorming.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            BrowserPrefab(brainstorming, "");
            Button("StartBrainstorminngButton", brainstorming, "Brainstorming teilen");
            // Only the start button shows at first.
            Button("StopBrainstorminngButton", brainstorming, "Teilen beenden").gameObject.SetActive(false);

            // The two mesh screens stand at x = -3 and x = 3 on z = -9.5, on the wall opposite the
            // course panels.
            GameObject screen3D = ScreenMesh("WebScreen", root.transform, new Vector3(-3, 2, -9.5f));
            var initializer = screen3D.AddComponent<Browser3DInitializer>();
            initializer.webBrowserUI = screen3D.AddComponent<WebBrowserUIBasic>();
            initializer.screenRenderer = screen3D.GetComponent<MeshRenderer>();
            GameObject worldScreen = ScreenMesh("WorldSpaceWebBrowser", root.transform, new Vector3(3, 2, -9.5f));
            worldScreen.AddComponent<WorldSpaceWebBrowser>().screenRenderer = worldScreen.GetComponent<MeshRenderer>();
            return root;
        }

        /// <summary>The Vuplex prefab with its view: a raw image that takes pointer input and may stream (off).</summary>
        static CanvasWebViewPrefab BrowserPrefab(Transform parent, string initialUrl)
        {
            var prefab = Add<CanvasWebViewPrefab>("CanvasWebViewPrefab", parent);
            prefab.InitialUrl = initialUrl;
            var view = Add<RawImage>("CanvasWebViewPrefabView", prefab.transform);
            view.gameObject.AddComponent<CanvasPointerInputDetector>();
            // The streaming component reads from the panel's raw image. It starts disabled, and
            // the toolbar's stream button is given a reference to it.
            var stream = view.gameObject.AddComponent<WebSocketTest>();
            stream.sourceImage = view;
            stream.enabled = false;
            return prefab;
        }

        static void Toolbar(CanvasWebViewPrefab prefab)
        {
            var bar = Add<BrowserButtonsController>("Toolbar", prefab.transform);
            bar.webBrowser = prefab;
            bar.BrowserInputField = Input("BrowserInputField", bar.transform, "URL eingeben");
            bar.BrowserGoButton = Button("BrowserGoButton", bar.transform, "Los");
            bar.BrowserBackButton = Button("BrowserBackButton", bar.transform, "Zurück");
            bar.BrowserForwardButton = Button("BrowserForwardButton", bar.transform, "Vor");
            bar.BrowserRefreshButton = Button("BrowserRefreshButton", bar.transform, "Neu laden");
            bar.BrowserAnsehenButton = Button("BrowserAnsehenButton", bar.transform, "Ansehen");
            bar.BrowserShareButton = Button("BrowserStreamButton", bar.transform, "Streamen");
            Set(bar, "BrowserEasyAccessMath", Button("BrowserEasyAccessMath", bar.transform, "Mathe"));
            Set(bar, "BrowserEasyAccessMoodle", Button("BrowserEasyAccessMoodle", bar.transform, "Moodle"));
            Set(bar, "BrowserBookmarkButton", Button("BrowserBookmarkButton", bar.transform, "Lesezeichen"));
            // GetComponentInChildren(true) also searches inactive children. It finds the component
            // that BrowserPrefab added under this prefab.
            Set(bar, "WebSocket", prefab.GetComponentInChildren<WebSocketTest>(true));
        }

        /// <summary>A screen mesh (a plane with its collider) on the back wall with its own blank material.</summary>
        static GameObject ScreenMesh(string name, Transform parent, Vector3 position)
        {
            GameObject screen = Thing(name, parent, position);
            // A scale of 4 by 2.25 gives the screen a 16:9 face.
            screen.transform.localScale = new Vector3(4, 2.25f, 0.05f);
            screen.AddComponent<MeshRenderer>().sharedMaterial = new Material((Material)null);
            screen.AddComponent<MeshCollider>();
            return screen;
        }
    }
}
