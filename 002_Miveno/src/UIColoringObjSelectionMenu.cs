/*
 * Runs a window with two panels that swap visibility through CanvasGroups: one lists the selected
 * scene objects, the other is the coloring view run by ColoringUIManager. Opening the window
 * activates it, adds the button listeners, shows the selection panel and turns on
 * ColoringObjSelectionManager's selection mode. Closing undoes these steps, empties the list and
 * dispatches GameStateChanged, with BuildMode when toggled shut and Normal when closed via the
 * CloseUIWindow event. List entries are added and removed by outside callers, keyed by object
 * instance ID, and selectedEntry holds the highlighted ID.
 */
using System.Collections.Generic;
using _Miveno.Scripts.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIColoringObjSelectionMenu : UIWindow
{
    /// <summary>
    /// Set by FinishSelection and cleared by CloseColoringUIManager.
    /// </summary>
    private bool coloringMenuActive;
    /// <summary>
    /// Static access point, assigned in Awake.
    /// </summary>
    public static UIColoringObjSelectionMenu Instance;

    #region Object Selection fields
    //-------------------------
    [Header("Object Selection")]
    [SerializeField] private CanvasGroup objectSelectionCanvasGroup;
    
    [Header("Object Selection Buttons")]
    [SerializeField] private Button clearSelectionButton;
    [SerializeField] private Button deleteEntryButton;
    [SerializeField] private Button finishSelectionButton;
    
    [Header("Object Selection Item List")]
    [SerializeField] private TextMeshProUGUI itemListText;
    [SerializeField] private GameObject itemContentArea; //can be any content area
    [SerializeField] private GameObject itemButtonPrefab; //prefab that will be spawned(add to a list)
    [SerializeField] private TextMeshProUGUI itemCount; //TMP text component that shows the amount of list items
    /// <summary>
    /// Keys are object instance IDs; the dictionary's count is what UpdateItemCount shows and what
    /// FinishSelection checks.
    /// </summary>
    private Dictionary<int, GameObject> buttonDictionary = new Dictionary<int, GameObject>(); //dictionary that contains all spawned item buttons
    /// <summary>
    /// -1 means no entry is highlighted.
    /// </summary>
    private int selectedEntry = -1;
    
    //-------------------------
    #endregion
    
   
    #region Coloring fields
    [Header("Coloring Menu")]
    [SerializeField] private GameObject coloringMenu;
    [SerializeField] private CanvasGroup coloringMenuCanvasGroup;
    
    #endregion

    #region public methods
    /// <summary>
    /// The CloseUIWindow subscription is made once for the component's lifetime. The selection
    /// panel starts visible and the coloring panel starts hidden.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        Instance = this;

        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
        
        SetCanvasGroup(objectSelectionCanvasGroup, true);
        SetCanvasGroup(coloringMenuCanvasGroup, false);
    }

    public void ToggleUIColoringObjSelectionMenu()
    {
        // Active comes from UIWindow, so the toggle follows the window's own open state.
        if (Active)
        {
            CloseUIColoringObjSelectionMenu();
        }
        else
        {
            OpenUIColoringObjSelectionMenu();
        }
    }

    private void OpenUIColoringObjSelectionMenu()
    {
        Activate(null, null, 0f);
        // Listeners are added on every opening and removed on every closing.
        AddButtonListeners();
        
        // Resets to the selection panel even if the window was last closed while the coloring
        // panel was showing.
        CloseColoringUIManager();
        
        ColoringObjSelectionManager.Instance.SetSelectionModeActive(true);
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.ColoringMenu);
    }

    private void CloseUIColoringObjSelectionMenu()
    {
        CloseColoringUIManager();
        RemoveButtonListeners();
        
        ColoringObjSelectionManager.Instance.SetSelectionModeActive(false);
        RemoveAllEntriesFromItemList();
        // Selection mode is turned off and the list emptied before the manager is told the menu
        // closed.
        ColoringObjSelectionManager.Instance.UIMenuClosed();
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.BuildMode);


        Deactivate(0f);
    }

    /// <summary>
    /// Does the same as CloseUIColoringObjSelectionMenu but dispatches GameState.Normal.
    /// OnCloseUIWindow calls it whether or not the window is open.
    /// </summary>
    public void CloseToGameplayHUD()
    {
        CloseColoringUIManager();
        RemoveButtonListeners();
        
        ColoringObjSelectionManager.Instance.SetSelectionModeActive(false);
        RemoveAllEntriesFromItemList();

        ColoringObjSelectionManager.Instance.UIMenuClosed();
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);

        Deactivate(0f);
    }

    /// <summary>
    /// Both panels are switched together, so only one of them is visible and receives clicks.
    /// </summary>
    private void CloseColoringUIManager()
    {
        ColoringUIManager.Instance.CloseColoringUIManager();
        coloringMenuActive = false;
        
        SetCanvasGroup(coloringMenuCanvasGroup, false);
        SetCanvasGroup(objectSelectionCanvasGroup, true);
    }
    #endregion

    #region private methods
    /// <summary>
    /// Returns from coloring to the selection panel. The list entries are kept, so the user can
    /// keep editing the same selection.
    /// </summary>
    public void SwitchToSelectionMenu()
    {
        CloseColoringUIManager();
        
        ColoringObjSelectionManager.Instance.SetSelectionModeActive(true);

        Debug.Log("Selected Items Count: " + ColoringObjSelectionManager.Instance.GetSelectedItemCount());
        Debug.Log("Button Dictionary Count: " + buttonDictionary.Count);
    }
    
    //Event for closing menu via ESC
    private void OnCloseUIWindow(object obj)
    {
        CloseToGameplayHUD();
    }
    
    private void AddButtonListeners()
    {
        // Paired with RemoveButtonListeners on every open and close, so each button has one
        // handler per open window; removing a listener that isn't present does nothing.
        clearSelectionButton.onClick.AddListener(ClearSelection);
        deleteEntryButton.onClick.AddListener(DeleteSelectedEntry);
        finishSelectionButton.onClick.AddListener(FinishSelection);
    }
    
    private void RemoveButtonListeners()
    {
        clearSelectionButton.onClick.RemoveListener(ClearSelection);
        deleteEntryButton.onClick.RemoveListener(DeleteSelectedEntry);
        finishSelectionButton.onClick.RemoveListener(FinishSelection);
    }
    
    /// <summary>
    /// Clears the List of selected Items and removes the outline component of all corresponding GameObjects.
    /// </summary>
    private void ClearSelection()
    {
        ColoringObjSelectionManager.Instance.ClearSelectedItemsList();
    }
    
    private void FinishSelection()
    {
        // With an empty list the click is ignored and the selection panel stays.
        if (buttonDictionary.Count > 0)
        {
            SetCanvasGroup(coloringMenuCanvasGroup, true);
            SetCanvasGroup(objectSelectionCanvasGroup, false);
            //start coloring
            ColoringObjSelectionManager.Instance.StartColoring();
            ColoringUIManager.Instance.OpenColoringUIManager();
            coloringMenuActive = true;
        }
    }

    private void DeleteSelectedEntry()
    {
        // Does nothing until an entry has been highlighted via OnItemButtonClicked.
        if (selectedEntry == -1)
        {
            Debug.Log("No entry selected.");
            return;
        }
            

        if (buttonDictionary.ContainsKey(selectedEntry))
        {
            // Only the manager's selection and the object's outline change here; this method never
            // touches buttonDictionary or destroys the list button.
            ColoringObjSelectionManager.Instance.RemoveObjFromSelectedItems(selectedEntry);
            ColoringObjSelectionManager.Instance.RemoveOutlineFromObject(selectedEntry);
            selectedEntry = -1;
        }
        else
        {
            Debug.Log("Invalid Entry Key.");
        }
    }

    private void UpdateItemCount()
    {
        // Shows the count with the prefix "Anzahl: ", for example "Anzahl: 3" for three entries.
        itemCount.text = "Anzahl: " + buttonDictionary.Count;
    }

    /// <summary>
    /// Creates a new entry in the selected Item List.
    /// </summary>
    public void AddEntryToItemList(string objectName, int objectInstanceID)
    {
        var button = Instantiate(itemButtonPrefab, itemContentArea.transform);
        // Strips the "(Clone)" suffix so instantiated objects are listed under their prefab name.
        objectName = objectName.Replace("(Clone)", "");
        button.GetComponentInChildren<TextMeshProUGUI>().text = objectName;
        
        // Dictionary.Add throws if the ID is already listed, so each object may be added only
        // once; by that point the button has already been instantiated.
        buttonDictionary.Add(objectInstanceID, button);

        // The delegate captures this entry's ID, so each button reports its own object.
        button.GetComponent<Button>().onClick.AddListener(delegate { OnItemButtonClicked(objectInstanceID); });
    
        UpdateItemCount();
    }

    public void RemoveEntryFromItemList(int objectInstanceID)
    {
        // An unknown ID is only logged, and the list is left unchanged.
        if (buttonDictionary.ContainsKey(objectInstanceID))
        {
            Destroy(buttonDictionary[objectInstanceID]);
            buttonDictionary.Remove(objectInstanceID);
            UpdateItemCount();
        }
        else
        {
            Debug.Log(string.Format("List does not contain item with ID {0}", objectInstanceID));
        }
    }
    
    public void RemoveAllEntriesFromItemList()
    {
        foreach (GameObject button in buttonDictionary.Values)
        {
            Destroy(button);
        }
        
        // Destroyed buttons are removed from the dictionary at once, even though Unity destroys
        // them at the end of the frame.
        buttonDictionary.Clear();
        UpdateItemCount();
    }

    /// <summary>
    /// Clicking the highlighted entry fades it out, clears selectedEntry and stops there. Clicking
    /// another entry fades the previous one out, fades this one to half alpha and records its ID.
    /// It then pulses every Outline on the selected object, widening to 20 over 0.25 s and back to
    /// 3 over 0.25 s.
    /// </summary>
    private void OnItemButtonClicked(int id)
    {
        GameObject selectedObj = ColoringObjSelectionManager.Instance.GetSelectedItemFromDict(id);
        // The indexer throws for an unknown ID; a button exists only while its ID is listed, since
        // removing an entry destroys the button.
        GameObject selectedEntryButton = buttonDictionary[id];
        
        // Enable the button's graphic
        bool cancelOutlineComponentLoop = false;
        if (selectedEntryButton != null)
        {
            var image = selectedEntryButton.GetComponent<Image>();
            if (image != null)
            {
                image.enabled = true;
                // Stops running fades on this image so rapid clicks don't leave two tweens
                // fighting over its alpha.
                image.DOKill();
                float endValue = 0f;
                float duration = 0.25f;
                
                Sequence seq = DOTween.Sequence();

                if (selectedEntry == id)
                {
                    seq.Append(image.DOFade(endValue, duration)
                        .SetEase(Ease.InQuad));
                    selectedEntry = -1;
                    cancelOutlineComponentLoop = true;
                }
                else
                {
                    // Disable the previously selected entry if it exists
                    if (selectedEntry != -1 && buttonDictionary.ContainsKey(selectedEntry))
                    {
                        var previousButtonImage = buttonDictionary[selectedEntry].GetComponent<Image>();
                        if (previousButtonImage != null)
                        {
                            previousButtonImage.enabled = true;
                            previousButtonImage.DOKill();
                            previousButtonImage.DOFade(endValue, duration)
                                .SetEase(Ease.InQuad);
                        }
                    }
                    seq.Append(image.DOFade(0.5f, duration)
                        .SetEase(Ease.OutQuad));
                    selectedEntry = id;
                }
                
            }
        }
        
        // Deselecting an entry skips the outline pulse.
        if (cancelOutlineComponentLoop)
        {
            return;
        }
        
        // Toggle the Outline component on the GameObject with the specified instance ID
        if (selectedObj != null)
        {
            // GetComponentsInChildren includes the object itself as well as its children.
            Outline[] outlines = selectedObj.GetComponentsInChildren<Outline>();
            foreach (var outline in outlines)
            {
                if (outline != null)
                {
                    outline.DOKill();
                    DOTween.Sequence()
                        .Append(DOTween.To(() => outline.OutlineWidth, x => outline.OutlineWidth = x, 20, .25f)
                            .SetEase(Ease.OutQuad))
                        .Append(DOTween.To(() => outline.OutlineWidth, x => outline.OutlineWidth = x, 3, .25f)
                            .SetEase(Ease.InQuad));
                }
                else
                {
                    Debug.Log("UIColoringObjSelectionMenu: Outline is null");
                }
            }

        }
        else
        {
            Debug.Log("UIColoringObjSelectionMenu: Object is null");
        }
    }
    
    /// <summary>
    /// Takes a GameObject and warns when it has no CanvasGroup, whereas the overload below silently
    /// ignores a null group.
    /// </summary>
    private void SetCanvasGroup(GameObject obj, bool state)
    {
        CanvasGroup canvasGroup = obj.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            // Besides setting the alpha, the hidden group stops being interactable and stops
            // blocking raycasts, so clicks reach the visible panel.
            canvasGroup.alpha = state ? 1 : 0;
            canvasGroup.interactable = state;
            canvasGroup.blocksRaycasts = state;
        }
        else
        {
            Debug.LogWarning("Object " + obj.name + " does not contain a Canvas Group component!");
        }
    }

    private void SetCanvasGroup(CanvasGroup canvas, bool state)
    {
        if (canvas != null)
        {
            canvas.alpha = state ? 1 : 0;
            canvas.interactable = state;
            canvas.blocksRaycasts = state;
        }
    }
    #endregion
}
