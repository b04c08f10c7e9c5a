/*
 * A UIWindow for the emote wheel. It opens and closes through ToggleEmoteWheel, reached from the
 * hotkey in Update, the close button and the wheel buttons via the static Instance. Opening
 * dispatches GameStateChanged with EmoteWheel and closing dispatches it with Normal. A
 * CloseUIWindow event closes it. The hotkey only works between the local player's spawn and
 * destroy events.
 */
using _Miveno.Scripts;
using _Miveno.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno
{
    public class EmoteWheelController : UIWindow
    {
        /// <summary>
        /// Set by the most recent Awake; EmoteWheelButton toggles the wheel through this reference.
        /// </summary>
        public static EmoteWheelController Instance;
        [SerializeField] private KeyCode emoteWheelKeycode;
        [SerializeField] private Button closeButton;
        private bool localPlayerSpawned;

        private void Awake()
        {
            // Awake hides UIWindow's, so the base setup is called explicitly.
            base.Awake();
            Instance = this;
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
            
            closeButton.onClick.AddListener(ToggleEmoteWheel);
        }

        private void OnDestroy()
        {
            base.OnDestroy();
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed,
                OnLocalPlayerObjectDestroyed);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
        }

        /// <summary>
        /// The wheel's hotkey toggles it while the local player is in the room and no text field
        /// blocks the hotkeys.
        /// </summary>
        private void Update()
        {
            // With no HotkeyController present, the hotkeys count as unblocked.
            bool hotkeysBlocked = HotkeyController.Instance != null && HotkeyController.Instance.HotkeysBlocked;
            // GetKeyDown fires only on the frame the key goes down, so holding the key toggles
            // once.
            if (localPlayerSpawned && !hotkeysBlocked && Input.GetKeyDown(emoteWheelKeycode))
                ToggleEmoteWheel();
        }

        private void OnCloseUIWindow(object obj)
        {
            // Doesn't check Active, so each CloseUIWindow event also dispatches GameStateChanged
            // with Normal.
            CloseEmoteWheel();
        }

        private void OnLocalPlayerObjectSpawned(object obj)
        {
            // Enables the hotkey in Update; the destroy event clears it again.
            localPlayerSpawned = true;
        }

        private void OnLocalPlayerObjectDestroyed(object obj)
        {
            localPlayerSpawned = false;
        }

        public void ToggleEmoteWheel()
        {
            if (Active)
                CloseEmoteWheel();
            else
                OpenEmoteWheel();
        }

        private void CloseEmoteWheel()
        {
            Deactivate();
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
        }

        private void OpenEmoteWheel()
        {
            Activate();
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.EmoteWheel);
        }
    }
}
