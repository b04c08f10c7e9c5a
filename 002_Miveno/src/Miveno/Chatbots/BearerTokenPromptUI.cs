using System;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots
{
    /// <summary>
    /// Popup that asks the player for the KI-Assistent token before a team or character chat
    /// (hosting a <see cref="BearerTokenEntryController"/> in Popup mode); the callback runs once
    /// a valid token is saved and the popup is hidden. Closing it calls nothing.
    /// </summary>
    public class BearerTokenPromptUI : MonoBehaviour
    {
        public static BearerTokenPromptUI Instance;

        /// <summary>The token window, inactive while no prompt is open.</summary>
        [SerializeField] private BearerTokenEntryController entry;
        [SerializeField] private Button[] closeButtons;

        private void Awake()
        {
            Instance = this;
            foreach (Button button in closeButtons)
                button.onClick.AddListener(Hide);
        }

        public void PromptForTeam(string teamId, Action onSaved) => Show(teamId, null, null, onSaved);

        public void PromptForCharacter(string characterId, Action onSaved) => Show(null, characterId, null, onSaved);

        /// <summary>Asks again after the stored token was rejected; <paramref name="retry"/> may be null.</summary>
        public void PromptReentryForTeam(string teamId, string message, Action retry) => Show(teamId, null, message, retry);

        public void Hide() => entry.gameObject.SetActive(false);

        private void Show(string teamId, string characterId, string message, Action onSaved)
        {
            entry.Mode = BearerTokenEntryController.DisplayMode.Popup;
            entry.ValidationTeamId = teamId;
            entry.ValidationCharacterId = characterId;
            entry.OnSaved = () =>
            {
                Hide();
                onSaved?.Invoke();
            };
            entry.gameObject.SetActive(true);
            BearerTokenMoreInfo moreInfo = entry.GetComponent<BearerTokenMoreInfo>();
            if (moreInfo != null) moreInfo.Collapse();
            if (!string.IsNullOrEmpty(message)) entry.ShowMessage(message);
        }
    }
}
