using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots.UI
{
    /// <summary>
    /// Asks how to talk to an AI character: alone (local) or as a presentation for everyone.
    /// hasExisting tells that a presentation is already running. Choosing closes the picker, then
    /// runs that choice.
    /// </summary>
    public class ChatModePickerUI : UIWindow
    {
        public static ChatModePickerUI Instance;

        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private GameObject existingPresentationHint;
        [SerializeField] private Button localButton;
        [SerializeField] private Button presentationButton;
        [SerializeField] private Button closeButton;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public static void Show(string title, string description, bool hasExisting, Action onLocal, Action onPresentation)
        {
            Instance.Open(title, description, hasExisting, onLocal, onPresentation);
        }

        private void Open(string title, string description, bool hasExisting, Action onLocal, Action onPresentation)
        {
            titleText.text = title;
            descriptionText.text = description ?? "";
            existingPresentationHint.SetActive(hasExisting);
            Bind(localButton, onLocal);
            Bind(presentationButton, onPresentation);
            Bind(closeButton, null);
            Activate();
        }

        private void Bind(Button button, Action choice)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                Deactivate();
                choice?.Invoke();
            });
        }
    }
}
