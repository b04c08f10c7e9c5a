/*
 * One emote entry on the emote wheel. It tints its Image while the pointer is over it, learns the
 * local player from LocalPlayerObjectSpawned, and on click plays its animation and toggles the
 * wheel through EmoteWheelController.Instance. Clicks before the player has spawned do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Miveno
{
    public class EmoteWheelButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private PlayerComponent localPlayerComponent;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Color deselectedColor;
        [SerializeField] private EAnimationID animationdID;
        [SerializeField] private bool selected;
        private Image imageComp;

        private void Start()
        {
            imageComp = GetComponent<Image>();
            // Starts in the deselected colour so hover tinting has a defined base state; without
            // an Image, tinting is skipped everywhere.
            if (imageComp != null) imageComp.color = deselectedColor;
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned,
                HandleLocalPlayerObjectSpawnedEvent);
        }

        private void HandleLocalPlayerObjectSpawnedEvent(object obj)
        {
            // Direct cast; a payload of any other type throws InvalidCastException.
            localPlayerComponent = (PlayerComponent)obj;
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            if (localPlayerComponent != null)
            {
                localPlayerComponent.PlayAnimation(animationdID, 1.0f);
                // The wheel is toggled only after a successful click with a known player, so it
                // stays open if no player is set.
                EmoteWheelController.Instance.ToggleEmoteWheel();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Enter and exit swap between the two inspector colours; there is no fade.
            if (imageComp != null) imageComp.color = selectedColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (imageComp != null) imageComp.color = deselectedColor;
        }
    }
}
