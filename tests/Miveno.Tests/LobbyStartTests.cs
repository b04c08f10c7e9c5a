/*
 * Builds the lobby scene against a test server, or an unreachable address, to check the version
 * gate and the panel manager's rules for opening and closing panels. Panels are opened and closed
 * only by dispatching global events, so these tests cover the path from EventHub to the panel
 * manager. A last test checks that dispatch keeps working while handlers change their own
 * subscriptions.
 */
using System.Collections.Generic;
using Miveno.Example;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The start: the version gate, the panel manager's rules and the event hub.</summary>
    public class LobbyStartTests : TestWorld
    {
        [Fact]
        public void MatchingServerVersionOpensTheLoginPanel()
        {
            var scene = LobbyScene.Build(StartServer());
            Engine.Step();
            // Right after building the scene, the update panel is invisible (alpha 0).
            Assert.Equal(0f, scene.VersionUpdatePanel.GetComponent<CanvasGroup>().alpha);
            Assert.True(Engine.RunUntil(() => scene.LoginPanel.Active, 10));
            Assert.False(scene.VersionUpdatePanel.Active);

            // The options, started with the lobby, show the screen's resolution and leave it as it is.
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Assert.Equal("FHD", scene.OptionsMenu.transform.Find("SettingsWindow/Resolution").GetComponent<TMPro.TMP_Dropdown>().captionText.text);
        }

        [Fact]
        public void OtherServerVersionOrNoServerOpensTheUpdatePanel()
        {
            // The server reports a different version, so the gate shows the update panel.
            var scene = LobbyScene.Build(StartServer(data => data["version"] = "0.0.1"));
            Assert.True(Engine.RunUntil(() => scene.VersionUpdatePanel.Active, 10));
            Assert.False(scene.LoginPanel.Active);

            // Reset clears the first scene before the second one is built.
            Engine.Reset();
            // Nothing listens on port 1, so the version check fails and the update panel opens.
            scene = LobbyScene.Build("http://127.0.0.1:1");
            Assert.True(Engine.RunUntil(() => scene.VersionUpdatePanel.Active, 10));
        }

        [Fact]
        public void PanelEventsOpenAndCloseByTheManagersRules()
        {
            var scene = LobbyScene.Build("http://127.0.0.1:1");
            Engine.RunUntil(() => scene.VersionUpdatePanel.Active, 10);

            // With closeOthers false, the update panel stays open and both panels count in
            // openPanels.
            Open(PanelID.LoginPanel, false);
            Assert.True(scene.LoginPanel.Active && scene.VersionUpdatePanel.Active);
            Assert.Equal(2, scene.PanelManager.openPanels.Count);

            // Closing the login panel leaves the update panel open.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIPanel, new ClosePanelEventArgs(PanelID.LoginPanel, false));
            Assert.False(scene.LoginPanel.Active);
            Assert.True(scene.VersionUpdatePanel.Active);

            // Opening with the default arguments closes every other open panel.
            Open(PanelID.LoginPanel);
            // The default closeOthers is true, so the update panel closes here.
            Assert.True(scene.LoginPanel.Active);
            Assert.False(scene.VersionUpdatePanel.Active);

            // PanelID.None closes every panel, so UIOpen turns false.
            Open(PanelID.None);
            Assert.False(scene.PanelManager.UIOpen);
            Engine.RunFor(0.5f);
            // After the 0.5-second fade, the login panel's alpha reaches 0.
            Assert.Equal(0f, scene.LoginPanel.GetComponent<UnityEngine.CanvasGroup>().alpha);
        }

        [Fact]
        public void EventHubHandlersMayDispatchAndUnsubscribeWhileDispatching()
        {
            var calls = new List<string>();
            System.Action<object> second = o => calls.Add("second " + o);
            System.Action<object> first = null;
            // The first handler removes itself and then dispatches again from inside the outer
            // dispatch.
            first = o =>
            {
                calls.Add("first " + o);
                EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.MicStateChanged, first);
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, false);
            };
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, first);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, second);

            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, true);

            // The nested dispatch runs at once and reaches only the second handler, with False.
            // The outer dispatch then carries on to the second handler with True.
            Assert.Equal(new[] { "first True", "second False", "second True" }, calls);
        }

        /// <summary>
        /// Opens a panel through the event hub. By default every other open panel is closed.
        /// </summary>
        private static void Open(PanelID id, bool closeOthers = true)
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(id, null, closeOthers));
        }
    }
}
