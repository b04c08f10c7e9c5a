using System.Collections.Generic;
using _Miveno.Scripts.UI;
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
    public class LobbyScene
    {
        public GameObject Root;
        public UIPanelManager PanelManager;
        public UIPanel LoginPanel;
        public UIPanel VersionUpdatePanel;

        /// <summary>Builds and activates the lobby; serverUrl, when given, replaces the settings' url.</summary>
        public static LobbyScene Build(string serverUrl = null)
        {
            RegisterPlaceholderAssets();
            if (serverUrl != null)
                Config.Instance.NetworkSettings.url = serverUrl.TrimEnd('/');

            var scene = new LobbyScene();
            scene.Root = new GameObject("Lobby");
            scene.Root.SetActive(false);

            GameObject managers = new GameObject("Managers");
            managers.transform.SetParent(scene.Root.transform, false);
            managers.AddComponent<VersionCheckController>();
            managers.AddComponent<GameStateManager>();

            Canvas canvas = Add<Canvas>("LobbyCanvas", scene.Root.transform);
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.gameObject.AddComponent<CanvasScaler>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();

            scene.LoginPanel = Panel<UIPanel>("LoginPanel", canvas.transform, PanelID.LoginPanel);
            Text("Title", scene.LoginPanel.transform, "Anmeldung");

            scene.VersionUpdatePanel = Panel<UIPanel>("VersionUpdateRequired", canvas.transform, PanelID.VersionUpdateRequired);
            Text("Message", scene.VersionUpdatePanel.transform,
                "Eine neue Version von Miveno ist verfügbar. Bitte aktualisiere die App, um fortzufahren.");

            scene.PanelManager = managers.AddComponent<UIPanelManager>();
            scene.PanelManager.UIPanels = new List<UIPanel> { scene.LoginPanel, scene.VersionUpdatePanel };
            scene.PanelManager.StartOnPanel = PanelID.LoginPanel;

            scene.Root.SetActive(true);
            return scene;
        }

        /// <summary>Blank stand-ins of the art and mixer assets the settings refer to.</summary>
        static void RegisterPlaceholderAssets()
        {
            var mixer = new AudioMixer { name = "MainAudioMixer" };
            Assets.Register("MainAudioMixer", mixer);
            Assets.Register("VoiceMixerGroup", new AudioMixerGroup { name = "VoiceMixerGroup", audioMixer = mixer });
            Assets.Register("SfxMixerGroup", new AudioMixerGroup { name = "SfxMixerGroup", audioMixer = mixer });
        }
    }
}
