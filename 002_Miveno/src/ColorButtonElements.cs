/*
 * Colors a menu button's icon, text and outline to show hover, press and which UI panel is open.
 * Awake hides the outline and subscribes to the EventHub's open and close panel events, and
 * OnDestroy unsubscribes. An open event naming one of the button's panel IDs selects it and gives
 * it the pressed color. An open event for PanelID.None, a close event for its panels, Deselect or
 * disabling the object returns it to black with no outline. While the button is selected, hover
 * enter and exit leave its colors alone, so the selected look survives the pointer moving away.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ColorButtonElements : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Taken from the same GameObject in Awake; only its ColorBlock (highlighted and pressed
    /// colors) is read.
    /// </summary>
    private Button button;
    [SerializeField] private Image buttonOutlineImage;
    [SerializeField] private Image buttonIcon;
    [SerializeField] private TMP_Text buttonText;
    /// <summary>
    /// The panels this button stands for, so one button can stay lit for several panels; duplicates
    /// do no harm because only Contains is used.
    /// </summary>
    [SerializeField] private List<PanelID> buttonPanelIDs;
    /// <summary>
    /// True from a matching open event until a matching close event or Deselect; while true, hover
    /// recoloring is skipped.
    /// </summary>
    private bool isSelected;
    void Awake()
    {
        button = GetComponent<Button>();
        // Hide the OutlineImage at the beginning
        buttonOutlineImage.color = Color.clear;
        // The handlers are removed only in OnDestroy, not in OnDisable, so panel events still
        // reach the button while it is inactive.
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, OnOpenUIPanel);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIPanel, OnCloseUIPanel);

    }

    void OnDestroy()
    {
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, OnOpenUIPanel);
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.CloseUIPanel, OnCloseUIPanel);
    }

    private void OnOpenUIPanel(object obj)
    {
        // Payloads of any other type are ignored.
        if (obj is OpenPanelEventArgs args)
        {
            if (buttonPanelIDs.Contains(args.PanelID))
            {
                Debug.Log("Open UI Window called for" + gameObject.name);
                isSelected = true;
                ChangeIconAndTextColor(button.colors.pressedColor);
                buttonOutlineImage.color = button.colors.pressedColor;
            }
            else if (args.PanelID == PanelID.None)
            {
                // Opening PanelID.None is how the menu hides its panels, so any listening button
                // drops its selection.
                Deselect();
            }
        }
    }


    private void OnCloseUIPanel(object obj)
    {
        if (obj is ClosePanelEventArgs args)
        {
            Debug.Log("Close UI Panel called for ID: " + args.PanelID.ToString());
            // A close event for a panel outside the list leaves this button as it is.
            if (buttonPanelIDs.Contains(args.PanelID))
            {

                Debug.Log("Close UI Window called for Button Object" + gameObject.name);
                isSelected = false;
                ChangeIconAndTextColor(Color.black);
                buttonOutlineImage.color = Color.clear;
            }
        }
    }

    #region Pointer

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isSelected)
        {
            // Change the Color of Icon and Text
            ChangeIconAndTextColor(button.colors.highlightedColor);
            // Show the OutlineImage
            buttonOutlineImage.color = button.colors.highlightedColor;
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isSelected)
        {

            // Change the Color of Icon and Text back to Black
            ChangeIconAndTextColor(Color.black);
            // Hide the OutlineImage
            buttonOutlineImage.color = Color.clear;
        }
    }
    /// <summary>
    /// Pressing recolors even a selected button but does not set isSelected; without a matching
    /// open event, the next pointer exit turns it back to black.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Change the Color of Icon and Text
        ChangeIconAndTextColor(button.colors.pressedColor);
        // Show the OutlineImage
        buttonOutlineImage.color = button.colors.pressedColor;
    }

    /// <summary>
    /// Left empty; it exists because the class implements IPointerUpHandler.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {

    }

    #endregion

    private void ChangeIconAndTextColor(Color color)
    {
        buttonIcon.color = color;
        buttonText.color = color;
    }

    public void Deselect()
    {
        isSelected = false;
        ChangeIconAndTextColor(Color.black);
        buttonOutlineImage.color = Color.clear;
        // Also clears the EventSystem's selected object so the Button's own selected tint does not
        // linger; skipped when no EventSystem is current.
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);
    }

    void OnDisable()
    {
        // Hiding the button resets it, so it shows as unselected when it reappears until another
        // open event arrives.
        Deselect();
    }

}
