/*
 * A clickable marker driven by AssetLibraryRaycaster.OnObjectHit. Each report while the game state
 * is Normal either hovers this marker, showing an outline and the hint badge and sending its
 * prompt on a left click that frame, or removes the outline when another object was hit. The
 * prompt goes to the target's open conversation if there is one, otherwise a new conversation
 * interaction starts. _hovered tracks the outline state so SetOutline only acts on changes.
 */
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using UnityEngine;

namespace Miveno.MarkerBoard
{
    /// <summary>
    /// Marker-Board trigger. Hover shows an outline + the avatar hint chip with the
    /// label; the left click sends the prompt to the target avatar.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class WhiteboardMarker : MonoBehaviour
    {
        [Tooltip("The avatar this marker asks. Drag a placed team member OR a single AI avatar.")]
        [SerializeField] private AssetLibraryObject target;

        [Tooltip("Short label shown in the hover tooltip (e.g. the stage name).")]
        [SerializeField] private string hoverLabel = "";

        [Tooltip("The exact text sent to the avatar/team when this marker is clicked.")]
        [SerializeField] [TextArea] private string prompt = "";

        [Header("Hover visuals")]
        [SerializeField] private Color outlineColor = Color.yellow;
        [SerializeField] private float outlineWidth = 4f;
        [SerializeField] private float labelHeightOffset = 0.25f;

        /// <summary>
        /// Mirrors the outline state and is checked before every show or hide.
        /// </summary>
        private bool _hovered;
        /// <summary>
        /// Cached on the first hover; it sits on the first child MeshRenderer's object.
        /// </summary>
        private Outline _outline;

        private void OnEnable()
        {
            AssetLibraryRaycaster.OnObjectHit += HandleOnObjectHit;
        }

        private void OnDisable()
        {
            AssetLibraryRaycaster.OnObjectHit -= HandleOnObjectHit;
            // Hides the outline when the component is disabled, so the marker doesn't stay
            // highlighted.
            SetOutline(false);
        }

        private void HandleOnObjectHit(GameObject hitObject)
        {
            // Only hover/ask while the game is in its Normal state.
            bool eligible = GameStateManager.Instance != null
                            && GameStateManager.Instance.CurrentState == GameState.Normal;

            if (!eligible)
            {
                if (_hovered) SetOutline(false);
                return;
            }

            if (hitObject == gameObject)
            {
                SetOutline(true);
                // An empty label shows no badge; hovering still shows the outline.
                if (!string.IsNullOrEmpty(hoverLabel))
                    AvatarChatHintBadge.Show(transform, labelHeightOffset, hoverLabel);
                // The click is only checked on frames the raycaster reports this object, so a
                // click elsewhere never asks.
                if (Input.GetMouseButtonDown(0))
                    Ask();
            }
            else if (_hovered)
            {
                SetOutline(false);
            }
        }

        private void Ask()
        {
            // The outline and badge are cleared before sending, even when no target is set.
            SetOutline(false);
            AvatarChatHintBadge.Hide();

            if (target == null)
            {
                Debug.LogWarning($"[WhiteboardMarker] '{name}' has no target avatar; nothing sent.");
                return;
            }

            // (1) an already-open conversation with this avatar receives the
            // question; (2) otherwise a new conversation interaction is started.
            if (target.TrySendToOpenConversation(prompt)) return;
            target.StartConversationInteraction(prompt);
        }
        private void SetOutline(bool on)
        {
            // Repeated calls with the same state return here, which keeps the per-report calls
            // cheap.
            if (_hovered == on) return;
            _hovered = on;

            if (on)
            {
                MeshRenderer renderer = GetComponentInChildren<MeshRenderer>();
                // Without a child MeshRenderer, _hovered is still true while nothing is drawn, so
                // a later hide only resets the flag.
                if (renderer == null) return;

                if (_outline == null)
                    _outline = renderer.GetComponent<Outline>() ?? renderer.gameObject.AddComponent<Outline>();

                // Mode, colour and width are reapplied on every show, so inspector edits take
                // effect on the next hover.
                _outline.OutlineMode = Outline.Mode.OutlineAll;
                _outline.OutlineColor = outlineColor;
                _outline.OutlineWidth = outlineWidth;
                _outline.enabled = true;
            }
            else if (_outline != null)
            {
                _outline.enabled = false;
            }
        }

    }
}
