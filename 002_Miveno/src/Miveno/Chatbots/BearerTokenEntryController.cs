using System;
using Miveno.Chatbots.Team.Core;
using KIAssistent;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots
{
    /// <summary>
    /// Controller for the "Bearer-Token eingeben" window. The user pastes their
    /// personal knowledge-base Bearer token, which is validated and saved to the
    /// device through PlayerTokenStore.Default.
    ///
    /// Two display modes:
    ///  - Popup: the status label is placed below the save button; the token is
    ///    checked against ValidationTeamId or ValidationCharacterId when set.
    ///  - Settings: the input is cleared after a successful save.
    /// Without a team/character context the config's default character is used
    /// for validation; without one the token is saved after the syntax check.
    /// </summary>
    public class BearerTokenEntryController : MonoBehaviour
    {
        public enum DisplayMode { Popup, Settings }

        [Header("Refs")]
        [SerializeField] private TMP_InputField tokenInput;
        [SerializeField] private Button saveButton;
        [SerializeField] private Button clearButton;
        [SerializeField] private Toggle showToggle;
        [SerializeField] private TMP_Text statusText;
        [SerializeField] private KIAssistentConfig config;

        [Header("Config")]
        [SerializeField] private DisplayMode mode = DisplayMode.Settings;

        /// <summary>Invoked after the token passed validation and was saved.</summary>
        public Action OnSaved;

        /// <summary>If non-empty (Popup mode), the token is validated against
        /// this team. Wins over ValidationCharacterId.</summary>
        public string ValidationTeamId;

        /// <summary>If non-empty (Popup mode, no ValidationTeamId), the token is
        /// validated against this character.</summary>
        public string ValidationCharacterId;

        private bool _popupStatusReparented;
        private static readonly Color OkColor = new Color(0.30f, 0.65f, 0.20f);
        private static readonly Color ErrColor = new Color(0.80f, 0.22f, 0.18f);
        private static readonly Color NeutralColor = new Color(0.25f, 0.25f, 0.25f);

        public DisplayMode Mode
        {
            get => mode;
            set => mode = value;
        }

        private void OnEnable()
        {
            // Re-enables Save on each enable, in case the window closed while a validation was
            // pending.
            SetInteractable(true);
            if (saveButton != null) saveButton.onClick.AddListener(OnSaveClicked);
            if (clearButton != null) clearButton.onClick.AddListener(OnClearClicked);
            if (showToggle != null) showToggle.onValueChanged.AddListener(OnShowToggled);
            if (tokenInput != null)
            {
                // The token is masked by default on every enable, whatever the toggle showed
                // before.
                tokenInput.contentType = TMP_InputField.ContentType.Password;
                tokenInput.onSubmit.AddListener(OnTokenSubmit);
            }
            // Shows whether a token is stored as soon as the window appears.
            RefreshStatus();
        }

        private void OnDisable()
        {
            if (saveButton != null) saveButton.onClick.RemoveListener(OnSaveClicked);
            if (clearButton != null) clearButton.onClick.RemoveListener(OnClearClicked);
            if (showToggle != null) showToggle.onValueChanged.RemoveListener(OnShowToggled);
            // Listeners are removed in OnDisable so repeated enables do not add duplicate
            // handlers.
            if (tokenInput != null) tokenInput.onSubmit.RemoveListener(OnTokenSubmit);
        }

        // Enter in the input field == Save.
        private void OnTokenSubmit(string _) => OnSaveClicked();

        /// <summary>Eye toggle: shows the token as plain text or masks it.</summary>
        private void OnShowToggled(bool show)
        {
            if (tokenInput == null) return;
            // Changing contentType does not redraw the existing text, hence the forced label
            // update.
            tokenInput.contentType = show
                ? TMP_InputField.ContentType.Standard
                : TMP_InputField.ContentType.Password;
            tokenInput.ForceLabelUpdate();
        }

        /// <summary>Shows whether a token is already saved.</summary>
        private void RefreshStatus()
        {
            bool saved = PlayerTokenStore.Default.HasToken;
            SetStatus(saved ? "Ein Token ist gespeichert." : "Noch kein Token gespeichert.", NeutralColor);
        }

        private void OnClearClicked()
        {
            // Clears both the stored token and the field; no validation is involved.
            PlayerTokenStore.Default.Clear();
            if (tokenInput != null) tokenInput.text = "";
            SetStatus("Token gelöscht.", NeutralColor);
        }

        /// <summary>Validates the entered token (syntax; character/team via API
        /// when the caller set ValidationCharacterId / ValidationTeamId) and
        /// saves it on success.</summary>
        private void OnSaveClicked()
        {
            // Whitespace is trimmed before checking, so a pasted token with trailing spaces or a
            // newline still passes. A missing input field gives null, which the syntax check
            // rejects.
            string candidate = tokenInput != null && tokenInput.text != null
                ? tokenInput.text.Trim() : null;

            if (!PlayerTokenStore.IsWellFormed(candidate))
            {
                SetStatus("Token muss mit \"kb_sk_\" beginnen.", ErrColor);
                return;
            }

            SetStatus("Token wird geprüft …", NeutralColor);
            // Save stays disabled until one of the callbacks runs, so a double-click cannot start
            // two validations.
            SetInteractable(false);

            Action onAccepted = () =>
            {
                // Unity's overloaded == is true for a destroyed controller, so a late API reply
                // cannot touch destroyed UI.
                if (this == null) return; // callback outlived the controller
                // The token is stored only after acceptance; the Popup-mode input keeps its text,
                // while Settings mode clears it.
                PlayerTokenStore.Default.Save(candidate);
                SetInteractable(true);
                if (mode == DisplayMode.Settings && tokenInput != null) tokenInput.text = "";
                SetStatus("✓ Token gespeichert", OkColor);
                OnSaved?.Invoke();
            };
            void OnRejected(string msg)
            {
                if (this == null) return;
                SetInteractable(true);
                SetStatus("Ungültig: " + msg, ErrColor);
            }

            // Team and character checks apply only in Popup mode. Settings mode always uses the
            // fallback, even when the IDs are set.
            if (mode == DisplayMode.Popup && !string.IsNullOrEmpty(ValidationTeamId))
            {
                TokenValidator.Instance.ValidateTeam(candidate, ValidationTeamId, onAccepted, OnRejected);
            }
            else if (mode == DisplayMode.Popup && !string.IsNullOrEmpty(ValidationCharacterId))
            {
                TokenValidator.Instance.ValidateCharacter(
                    candidate,
                    ValidationCharacterId,
                    onAccepted,
                    OnRejected
                );
            }
            else
            {
                // Fallback: the configured default character when the window
                // wasn't opened with a character context.
                string validationCharacter = config != null ? config.defaultCharacterId : "";
                if (!string.IsNullOrEmpty(validationCharacter))
                    TokenValidator.Instance.ValidateCharacter(candidate, validationCharacter, onAccepted, OnRejected);
                else
                    onAccepted(); // no character to validate against
            }
        }

        /// <summary>Shows a message pushed from outside in the error color.</summary>
        public void ShowMessage(string message) => SetStatus(message, ErrColor);

        private void SetStatus(string msg) => SetStatus(msg, NeutralColor);

        private void SetStatus(string msg, Color color)
        {
            if (statusText == null) return;
            EnsureStatusVisible();
            // An empty message hides the label instead of showing an empty box.
            statusText.gameObject.SetActive(!string.IsNullOrEmpty(msg));
            statusText.text = msg;
            statusText.color = color;
        }

        /// <summary>Popup mode: reparents the status label once to this window
        /// and places it below the save button.</summary>
        private void EnsureStatusVisible()
        {
            // Settings mode keeps the label where the layout put it.
            if (mode != DisplayMode.Popup || statusText == null || saveButton == null) return;
            RectTransform statusRt = statusText.rectTransform;
            if (!_popupStatusReparented)
            {
                // worldPositionStays is false, so the label takes its anchors and size from the
                // values below, not from its old parent.
                statusRt.SetParent(transform as RectTransform, false);
                statusRt.anchorMin = statusRt.anchorMax = new Vector2(0.5f, 0.5f);
                statusRt.pivot = new Vector2(0.5f, 1f);   // long text grows DOWN, never past the bottom edge
                // A fixed 620x50 box; longer text wraps downward from the top pivot.
                statusRt.sizeDelta = new Vector2(620f, 50f);
                statusText.alignment = TextAlignmentOptions.Top;
                statusText.enableWordWrapping = true;
                _popupStatusReparented = true;
            }
            // Position is recomputed on every status change so the label follows the button if it
            // moves. It sits 10 units below the button's bottom edge: for a 60-high button, -30 -
            // 10 = -40 in button space.
            var buttonRt = saveButton.transform as RectTransform;
            statusRt.position = buttonRt.TransformPoint(
                new Vector3(0f, -buttonRt.rect.height * 0.5f - 10f, 0f));
        }

        private void SetInteractable(bool on)
        {
            if (saveButton != null) saveButton.interactable = on;
        }
    }
}
