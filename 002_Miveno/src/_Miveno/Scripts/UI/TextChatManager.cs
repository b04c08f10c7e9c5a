/*
 * Runs the in-game text chat window: it shows incoming messages, lets the local player type and
 * send, and fades out after inactivity. Everything waits for the local player to spawn, which
 * clears the log and starts listening for received messages; the player's destruction stops that
 * listening. Opening input blocks movement and hotkeys and dispatches the Chatting state, and
 * closing releases them and dispatches Normal. A countdown timer drives the fade: ResetChatFade
 * sets it to 20 s at full opacity, and Update counts it down until a 0.4 s DOTween fade starts.
 */
using DG.Tweening;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace _Miveno.Scripts.UI
{
    public class TextChatManager : UIWindow, IPointerEnterHandler, IPointerExitHandler
    {
        private float timeToFade = 20f;
        [SerializeField] private GameObject chatContainer;
        [SerializeField] private CanvasGroup chatFieldCanvasGroup;
        [SerializeField] private TMP_Text chatText;
        [SerializeField] private TMP_InputField chatMarkField;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Button sendButton;

        private bool chatMarkFieldActive = false;
        private bool localPlayerSpawned = false;
        [SerializeField] public bool chatActive = false;
        private float timer;

        public bool cursorOverWindow = false;

        private static TextChatManager _instance;
        /// <summary>
        /// Solange gesetzt, bleibt das Chatfenster ausgeblendet und reagiert nicht auf Eingaben.
        /// </summary>
        bool _suppressed;

        private void Awake()
        {
            base.Awake();
            _instance = this;
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.GameStateChanged, OnGameStateChanged);
        }

        /// <summary>
        /// Does nothing without an instance or when the flag already has the requested value.
        /// Switching on closes open input first, so movement and hotkeys are released and Normal is
        /// dispatched, and it also frees camera zoom in case the pointer was over the window.
        /// Switching off shows the window again only if a local player exists.
        /// </summary>
        public static void Suppress(bool on)
        {
            if (_instance == null || _instance._suppressed == on) return;
            _instance._suppressed = on;
            if (on)
            {
                if (_instance.chatActive) _instance.DeactivateChatInput();
                _instance.Deactivate();
                _instance.cursorOverWindow = false;
                if (SimplePlayerMovement.Instance != null) SimplePlayerMovement.Instance.BlockCameraZoom(false);
            }
            else
            {
                if (_instance.localPlayerSpawned) _instance.Activate();
                _instance.ResetChatFade();
            }
        }

        /// <summary>
        /// Any state other than Chatting or Normal makes the chat fade out after about 0.1 s.
        /// Opening and closing the chat dispatch exactly those two states, so they never trigger
        /// this.
        /// </summary>
        private void OnGameStateChanged(object obj)
        {
            var state = (GameState)obj;

            if(state == GameState.Chatting) return;
            if(state == GameState.Normal) return;

            timer = 0.1f;
        }

        private void OnCloseUIWindow(object obj)
        {
            timer = 0.1f;
        }

        private void Update()
        {
            if (_suppressed) return;
            if (localPlayerSpawned)
            {
                if (chatActive)
                {
                    SimplePlayerMovement.Instance.BlockMovement(true);
                    HotkeyController.Instance.BlockHotkeys(true);

                    // Return sends non-empty text and closes on empty text; Escape or a click
                    // outside the window also closes. The send button is only refreshed on frames
                    // where none of these fired and the pointer is over the window.
                    if (Input.GetKeyDown(KeyCode.Return))
                    {
                        if (inputField.text != string.Empty)
                            SendMessage();
                        else
                            DeactivateChatInput();
                    }
                    else if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        DeactivateChatInput();
                    }
                    else if (!cursorOverWindow)
                    {
                        if (Input.GetKeyDown(KeyCode.Mouse0))
                            DeactivateChatInput();
                    }
                    else if (inputField.text != string.Empty)
                    {
                        sendButton.interactable = true;
                    }
                    else
                    {
                        sendButton.interactable = false;
                    }
                }
                else if (Input.GetKeyDown(KeyCode.Return) && UIPanelManager.Instance.openPanels.Count == 0 && !ChatbotConversationHandler.Instance.Active)
                {
                     ActivateChatInput();
                }

                HandleInputFieldForTextMarking();
                StartFadeChat();
            }
        }

        /// <summary>
        /// While the chat is not faded (timer above 0) and the mouse is over the mark field, the
        /// plain text is swapped for that input field, which holds a copy of the same content.
        /// </summary>
        private void HandleInputFieldForTextMarking()
        {
            if (IsMouseOverRect(chatMarkField.GetComponent<RectTransform>()) && timer > 0)
            {
                chatMarkField.gameObject.SetActive(true);
                chatText.gameObject.SetActive(false);
            }
            else
            {
                chatMarkField.gameObject.SetActive(false);
                chatText.gameObject.SetActive(true);
            }
        }

        private bool IsMouseOverRect(RectTransform rectTransform)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        private void OnChatMessageReceived(object obj)
        {
            string chatMessage = DetectAndHighlightUrls(obj as string);
            chatText.text += "\n" + chatMessage;
            chatMarkField.text = chatText.text;
            ResetChatFade();
        }

        private void OnLocalPlayerObjectSpawned(object obj)
        {
            localPlayerSpawned = true;
            if (!_suppressed) Activate();
            ResetChatFade();
            inputField.interactable = false;
            sendButton.interactable = false;
            chatText.text = string.Empty;
            chatMarkField.gameObject.SetActive(false);
            chatMarkField.text = string.Empty;
            chatContainer.SetActive(true);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.ChatMessageReceived, OnChatMessageReceived);
        }

        private void OnLocalPlayerObjectDestroyed(object obj)
        {
            localPlayerSpawned = false;
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.ChatMessageReceived, OnChatMessageReceived);
            // Input left open ends with the player, so the next one is not blocked.
            if (chatActive)
            {
                chatActive = false;
                HotkeyController.Instance.BlockHotkeys(false);
            }
        }

        /// <summary>
        /// Counts down only while the timer is positive, so the fade tween starts once, on the
        /// frame the timer crosses zero.
        /// </summary>
        private void StartFadeChat()
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;

                if(timer <= 0)
                {
                    DOTweenModuleUI.DOFade(chatFieldCanvasGroup, 0, 0.4f);
                }
            }
        }

        /// <summary>
        /// Skipped while suppressed, so a hidden window does not get its alpha restored.
        /// </summary>
        private void ResetChatFade()
        {
            if (_suppressed) return;
            timer = timeToFade;
            // A fade-out still running would take the fresh alpha down again.
            chatFieldCanvasGroup.DOKill();
            chatFieldCanvasGroup.alpha = 1;
        }   

        private void DeactivateChatInput()
        {
            sendButton.interactable = false;
            inputField.interactable = false;
            inputField.text = string.Empty;
            chatActive = false;
            ResetChatFade();
            StartFadeChat();
            SimplePlayerMovement.Instance.BlockMovement(false);
            HotkeyController.Instance.BlockHotkeys(false);
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
        }

        public void ActivateChatInput()
        {
            SimplePlayerMovement.Instance.BlockMovement(true);
            HotkeyController.Instance.BlockHotkeys(true);
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Chatting);
            inputField.interactable = true;
            inputField.Select();
            chatActive = true;
            ResetChatFade();
            StartFadeChat();
        }

        public void SendMessage()
        {
            if (inputField.text != string.Empty)
            {
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.ChatMessageEntered, inputField.text);
                DeactivateChatInput();
            }
        }

        /// <summary>
        /// The URL pattern excludes '&lt;', so a match never spans an escaped bracket. Escaping
        /// each '&lt;' in noparse makes user-typed tags render literally.
        /// </summary>
        private string DetectAndHighlightUrls(string text)
        {
            Regex urlRegex = new Regex(@"(https?://[^\s<>""]+|www\.[^\s<>""]+)");

            return urlRegex.Replace(EscapeRichText(text), match =>
            {
                string url = match.Value;
                return $"<color=blue><link=\"{url}\"><u>{url}</u></link></color>";
            });
        }

        private static string EscapeRichText(string text)
        {
            return text.Replace("<", "<noparse><</noparse>");
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            cursorOverWindow = true;

            // Zoom is blocked only when the window is fully visible, so a faded or fading chat
            // does not take over camera zoom.
            if(chatFieldCanvasGroup.alpha == 1)
                SimplePlayerMovement.Instance.BlockCameraZoom(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            cursorOverWindow = false;
            SimplePlayerMovement.Instance.BlockCameraZoom(false);
        }
    }
}
