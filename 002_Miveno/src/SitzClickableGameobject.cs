/*
 * Opens and closes the seat planner in response to raycaster hits and global panel events. Each
 * instance subscribes in OnEnable and unsubscribes in OnDisable, so only enabled objects react.
 * Hovering this object shows a mouse tooltip. Releasing the left button on it activates the
 * planner form and live camera and dispatches the Sitzplaner game state. Opening any other UI
 * panel reverses this.
 */
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using UnityEngine;

public class SitzClickableGameobject : MonoBehaviour
{

    [SerializeField] private GameObject FormManager;
    [SerializeField] private GameObject LiveCamera;

    [Header("Mouse Tooltip")]
    [SerializeField] private GameObject mouseTooltip;
    [SerializeField] private GameObject mouseTooltipIcon;
    [SerializeField] private Transform tooltipTransform;

    private void OnEnable()
    {

        AssetLibraryRaycaster.OnObjectHit += HandleOnObjectHit;
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, HandleOpenUIPanelEvent);
    }

    private void OnDisable()
    {
        AssetLibraryRaycaster.OnObjectHit -= HandleOnObjectHit;
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, HandleOpenUIPanelEvent);
    }

    private void HandleOpenUIPanelEvent(object args)
    {
        OpenPanelEventArgs ev_args = (OpenPanelEventArgs)args;
 
        // Opening any real panel closes the planner form, with its live camera and game state as
        // its close button does, and hides its tooltip.
        if (ev_args.PanelID != PanelID.None)
        {
            // The Normal state is dispatched only if the form was open, so a panel opened while
            // the planner is closed fires no state change.
            if (FormManager.activeSelf)
            {
                LiveCamera.SetActive(false);
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
            }
            FormManager.SetActive(false);
            DisplayMouseTooltip(false);
        }
    }

    private void HandleOnObjectHit(GameObject hitObject)
    {
        // Every instance receives every hit, so hovering anything not tagged Clickable makes each
        // instance clear the tooltips.
        if (hitObject.tag != "Clickable")
        {
            AssetLibraryUIManager.Instance.ResetTooltips();
            DisplayMouseTooltip(false);
            return;
        }
        // A Clickable object other than this one leaves this instance's tooltip as it is.
        if (hitObject != gameObject)
            return;

        //show tooltip
        DisplayMouseTooltip(true);

     
        // GetMouseButtonUp is true only in the frame the button is released, so one click opens
        // the planner once.
        if (Input.GetMouseButtonUp(0))
        {
            
            FormManager.SetActive(true);
            LiveCamera.SetActive(true);
            DisplayMouseTooltip(false);
            
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Sitzplaner);
        }

    }

    private void DisplayMouseTooltip(bool state)
    {
        if (state)
        {
            if (MouseTooltipManager.Instance != null)
                MouseTooltipManager.Instance.Show(tooltipTransform);
        }
        else
        {
            if (MouseTooltipManager.Instance != null)
                MouseTooltipManager.Instance.Hide();
        }
    }

}
