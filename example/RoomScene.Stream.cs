using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The browsers' live stream as the scene and the panel prefab would hold them: each panel's share and stop
    /// buttons, the buttons in each panel that project its stream onto another panel (1 to 6), the toolbar's eye
    /// icons, and the stream of the brainstorming browser: its share and stop buttons and a second browser that
    /// the others watch it on. Each player carries that single browser's share.
    /// </summary>
    public partial class RoomScene
    {
        void BuildStream()
        {
            Sprite eye = Icon("eye"), hide = Icon("hide");
            for (int i = 0; i < BrowserPrefixes.Length; i++)
            {
                Transform panel = Browsers.transform.Find(BrowserPrefixes[i] + "VuplexBrowserToBeShared");
                Button(BrowserPrefixes[i] + "BrowserShareButton", panel, "Stream teilen");
                Button(BrowserPrefixes[i] + "BrowserStopShareButton", panel, "Stream beenden").gameObject.SetActive(false);
                Transform prefab = panel.Find("CanvasWebViewPrefab");
                Transform projection = Node("ProjectStream", prefab).transform;
                for (int n = 1; n <= BrowserPrefixes.Length; n++)
                {
                    Set(Button("ProjectOnto" + n, projection, n.ToString()).gameObject.AddComponent<CopyVuplexBrowser>(), "destinationVuplexNumber", n);
                }
                BrowserButtonsController toolbar = prefab.GetComponentInChildren<BrowserButtonsController>(true);
                toolbar.eyeImage = eye;
                toolbar.hideImage = hide;
            }

            Transform brainstorming = Browsers.transform.Find("VuplexBrowserToBeShared");
            var buttons = brainstorming.gameObject.AddComponent<BrowserShareButtonsController>();
            buttons.startShareButton = Button("BrowserShareButton", brainstorming, "Als Stream teilen");
            buttons.stopShareButton = Button("BrowserStopShareButton", brainstorming, "Stream beenden");
            buttons.stopShareButton.gameObject.SetActive(false);
            Canvas viewer = Add<Canvas>("VuplexStreamViewer", Browsers.transform);
            viewer.renderMode = RenderMode.WorldSpace;
            BrowserPrefab(viewer.transform, "about:blank");
            PlayerPrefab.AddComponent<BrowserSharing>();
        }
    }
}
