/*
 * One emote entry in the emote panel. It learns the local player from the LocalPlayerObjectSpawned
 * event, and on click plays its animation and toggles the panel through
 * EmotePanelController.Instance. Clicks before a local player has spawned do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Miveno
{
    public class EmoteWPanelButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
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
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned,
                HandleLocalPlayerObjectSpawnedEvent);
        }

        private void HandleLocalPlayerObjectSpawnedEvent(object obj)
        {
            // The payload is cast directly, so a payload of another type throws
            // InvalidCastException.
            localPlayerComponent = (PlayerComponent)obj;
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            if (localPlayerComponent != null)
            {
                // Plays at speed factor 1.0; the panel is then toggled, which closes it while it
                // is open.
                localPlayerComponent.PlayAnimation(animationdID, 1.0f);
                EmotePanelController.Instance.ToggleEmotePanel();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }
    }
}
