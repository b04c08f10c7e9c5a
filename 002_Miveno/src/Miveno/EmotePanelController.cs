/*
 * A UIWindow for the emote panel, opened and closed through ToggleEmotePanel, which is reached
 * from the close button and from panel emote buttons via the static Instance. Every open
 * dispatches GameStateChanged with EmotePanel and every close dispatches it with Normal. Any
 * CloseUIWindow global event also closes it. The global events subscribed in Awake are
 * unsubscribed in OnDestroy.
 */
using _Miveno.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno
{
    public class EmotePanelController : UIWindow
    {
        /// <summary>
        /// Set by the most recent Awake; panel buttons reach the panel only through this reference.
        /// </summary>
        public static EmotePanelController Instance;
        [SerializeField] private KeyCode emotePanelKeycode;
        [SerializeField] private Image emotePanelButtonBackground;
        [SerializeField] private Image[] emotePanelButtonVisuals;
        [SerializeField] private Button closeButton;
        private bool localPlayerSpawned;
        private Color white = Color.white;
        private Color black = Color.black;

        private void Awake()
        {
            // This Awake hides UIWindow's, so the base setup has to be called explicitly.
            base.Awake();
            Instance = this;
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
            closeButton.onClick.AddListener(ToggleEmotePanel);
        }

        private void OnDestroy()
        {
            base.OnDestroy();
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed,
                OnLocalPlayerObjectDestroyed);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
        }

        private void OnCloseUIWindow(object obj)
        {
            // Runs without checking Active, so every CloseUIWindow event also dispatches
            // GameStateChanged with Normal, even if the panel was already closed.
            CloseEmotePanel();
        }

        private void OnLocalPlayerObjectSpawned(object obj)
        {
            localPlayerSpawned = true;
        }

        private void OnLocalPlayerObjectDestroyed(object obj)
        {
            localPlayerSpawned = false;
        }


        public void ToggleEmotePanel()
        {
            // Active comes from UIWindow and decides the direction of the toggle.
            if (Active)
                CloseEmotePanel();
            else
                OpenEmotePanel();
        }

        private void CloseEmotePanel()
        {
            Deactivate();
            // The window is deactivated before listeners hear that the game is back in the Normal
            // state.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
        }


        private void OpenEmotePanel()
        {
            Activate();
            // Listeners receive EmotePanel as the new game state once the window is active.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.EmotePanel);
        }

        private void MenuActiveButtonColor()
        {
            var tempColor = white;
            tempColor.a = 1;
            emotePanelButtonBackground.color = tempColor;
            tempColor = black;
            foreach (var image in emotePanelButtonVisuals) image.color = tempColor;
        }

        private void MenuInactiveButtonColor()
        {
            var tempColor = black;
            tempColor.a = .5f;
            emotePanelButtonBackground.color = tempColor;

            tempColor = white;
            tempColor.a = 1f;
            foreach (var image in emotePanelButtonVisuals) image.color = tempColor;
        }
    }
}
