/*
 * Toggles a tutorial window from its close buttons. It dispatches the Instructions state when
 * opened and Normal when closed, and it blocks camera zoom while the pointer is over it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _Miveno.Scripts.UI
{
    public class TutorialUIWindow : UIWindow, IPointerEnterHandler, IPointerExitHandler
    {
        public static TutorialUIWindow Instance;
        [SerializeField] private Button[] closeButtons;

        private void Awake()
        {
            base.Awake();
            Instance = this;

            foreach (var closeButton in closeButtons)
            {
                closeButton.onClick.AddListener(ToggleTutorialWindow);
            }

            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
        }

        /// <summary>
        /// Every CloseUIWindow event runs the close path, so Normal is dispatched even if the
        /// tutorial was already closed.
        /// </summary>
        private void OnCloseUIWindow(object obj)
        {
            CloseTutorialUI();
        }

        public void ToggleTutorialWindow()
        {
            if(Active)
                CloseTutorialUI();
            else
                OpenTutorialUI();
        }

        private void OpenTutorialUI()
        {
            Activate();
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Instructions);
        }

        private void CloseTutorialUI()
        {
            Deactivate();
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);     
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SimplePlayerMovement.Instance.BlockCameraZoom(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SimplePlayerMovement.Instance.BlockCameraZoom(false);
        }
    }
}
