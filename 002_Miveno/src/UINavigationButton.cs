using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UINavigationButton : Button {
    [SerializeField] private PanelID OpenPanelOnClick;
    [SerializeField] private bool CloseOpenWindows;

    public override void OnPointerClick(PointerEventData eventData) { 
        // The base call runs the Button's onClick listeners before the panel-open event is
        // dispatched; the event follows only a click the Button took (left, active, interactable).
        base.OnPointerClick(eventData);
        if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel,new OpenPanelEventArgs(OpenPanelOnClick, null, CloseOpenWindows));
    }
}
