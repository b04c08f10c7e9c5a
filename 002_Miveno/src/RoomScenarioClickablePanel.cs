/*
 * Makes one room scenario object clickable. It listens to hits broadcast by AssetLibraryRaycaster
 * and shows the mouse tooltip while this object is hovered. On left mouse-up it opens or closes
 * the room scenario UI, switching the global game state between Sitzplaner and Normal. Any UI
 * panel opening hides the tooltip.
 */
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using UnityEngine;

public class RoomScenarioClickablePanel : MonoBehaviour
{
    [SerializeField] private RoomScenarioPrefabManager roomScenarioPrefabManager;
    [SerializeField] private GameObject Parent;

    [Header("Mouse Tooltip")] [SerializeField]
    private GameObject mouseTooltip;

    [SerializeField] private GameObject mouseTooltipIcon;
    [SerializeField] private Transform tooltipTransform;

    private void OnEnable()
    {
        AssetLibraryRaycaster.OnObjectHit += HandleOnObjectHit;
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, HandleOpenUIPanelEvent);
    }

    private void OnDisable()
    {
        // Subscriptions are paired with OnEnable, so a disabled panel receives no hits; EventHub
        // is only unsubscribed from while its instance still exists.
        AssetLibraryRaycaster.OnObjectHit -= HandleOnObjectHit;
        if (EventHub.Instance != null)
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, HandleOpenUIPanelEvent);
    }

    private void HandleOpenUIPanelEvent(object args)
    {
        if (((OpenPanelEventArgs)args).PanelID != PanelID.None) DisplayMouseTooltip(false);
    }

    private void HandleOnObjectHit(GameObject hitObject)
    {
        if (hitObject == null) return;
        // Hits arrive for any object, not only this one. A hit on anything not tagged Clickable
        // clears all asset library tooltips and this tooltip, while a Clickable hit on another
        // object is left to that object's own handler.
        if (hitObject.tag != "Clickable")
        {
            AssetLibraryUIManager.Instance.ResetTooltips();
            DisplayMouseTooltip(false);
            return;
        }

        if (hitObject != gameObject) return;
        DisplayMouseTooltip(true);
        // GetMouseButtonUp is true only in the frame the button is released. Opening also hands
        // the controller this panel's manager and parent, so the UI works on this scenario.
        if (Input.GetMouseButtonUp(0))
        {
            if (UIRoomScenarioController.Instance.Active)
            {
                UIRoomScenarioController.Instance.ToggleUIRoomScenarioController();
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
            }
            else
            {
                UIRoomScenarioController.Instance.ToggleUIRoomScenarioController();
                UIRoomScenarioController.Instance.SetRoomScenarioPrefabManager(roomScenarioPrefabManager);
                UIRoomScenarioController.Instance.currentRoomScenarioPrefab = Parent;

                DisplayMouseTooltip(false);
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Sitzplaner);
            }
        }
    }

    private void DisplayMouseTooltip(bool state)
    {
        if (tooltipTransform == null) return;

        if (state)
            MouseTooltipManager.Instance?.Show(tooltipTransform);
        else
            MouseTooltipManager.Instance?.Hide();
    }
}
