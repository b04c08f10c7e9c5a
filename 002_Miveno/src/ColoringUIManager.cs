/*
 * Drives the colouring panel. On opening, it reads the current selection from
 * ColoringObjSelectionManager and builds one UIColorableObject row, each preceded by a separator
 * line, for every selected object. With two or more objects it also shows a colour-all field. As a
 * UIColorableItem it can take colours from the shared picker itself and pass them to every row.
 * Closing removes the button listeners, cancels an open picker, moves the picker back to the
 * colour-all field and destroys every row, clearing each row's scene ColorableObject. The active
 * flag guards opening and closing, so repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColoringUIManager : UIColorableItem
{
    public static ColoringUIManager Instance;

    // Dictionary to store the selected objects (Key = Instance ID, Value = Corresponding UIColorableObject component)
    private Dictionary<int, UIColorableObject> UIColorableObjectsDict = new Dictionary<int, UIColorableObject>();

    /// <summary>
    /// Kept so closing can destroy exactly the separators this panel created.
    /// </summary>
    private List<GameObject> instantiatedSeparatorLines = new List<GameObject>();

    [Header("Prefabs")]

    [SerializeField]
    private GameObject ColorableObjectPrefab;
    [SerializeField]
    private GameObject ColorablePartPrefab;
    [SerializeField]
    private GameObject ColorablePartCollectionPrefab;
    [SerializeField]
    private GameObject separatorLine;

    [Header("Components")]

    [SerializeField]
    private RectTransform contentArea;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private GameObject colorPicker;

    [Header("Buttons")]
    [SerializeField]
    private Button backButton;
    [SerializeField]
    private Button resetAllButton;
    [SerializeField]
    private Button finishButton;

    /// <summary>
    /// Set only at the end of opening and closing, and it makes each of those calls a no-op when
    /// repeated.
    /// </summary>
    private bool active;

    /// <summary>
    /// A snapshot of the selection size taken at open time. Later selection changes do not update
    /// it.
    /// </summary>
    private int selectedObjectCount;

    private bool multipleObjectsSelected;

    /// <summary>
    /// Every enabled UIColorableItem subscribes to this in OnEnable, so one picker button press
    /// reaches all of them with the presser's instance ID.
    /// </summary>
    public static Action<int> OnColorPickerButtonClicked;

    [Header("Color All Option Field")]
    [SerializeField]
    private GameObject colorAllOptionField;

    [SerializeField]
    private TextMeshProUGUI countText;

    void Awake()
    {
        // This Awake hides the base one rather than overriding it, so the base must be called here
        // to cache the ID and wire the picker button.
        base.Awake();

        Instance = this;

        // The colour-all field and the picker start hidden and appear only when opening needs
        // them.
        colorAllOptionField.SetActive(false);
        colorPicker.SetActive(false);

        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
    }

    public void ToggleColoringUIManager()
    {
        if (active)
        {
            CloseColoringUIManager();
        }
        else
        {
            OpenColoringUIManager();
        }
    }

    public void OpenColoringUIManager()
    {
        if (!active)
        {
            Debug.Log("Open ColoringUIManager-1: Selected Items Count: " + ColoringObjSelectionManager.Instance.GetSelectedItemCount().ToString());

            SetCanvasGroup(canvasGroup, true);
            // Listeners are added on every open and cleared with RemoveAllListeners on close, so
            // the pairing keeps each button from gaining duplicate handlers.
            AddButtonListeners();

            GatherSelectedObjects();

            // With 3 objects selected, the field appears and reads "Ausgewählt: 3". With 1 object,
            // it stays hidden and no colour-all option is offered.
            if (selectedObjectCount >= 2)
            {
                multipleObjectsSelected = true;
                colorAllOptionField.SetActive(true);
                SetCountText(selectedObjectCount);
                // The rebuild waits a frame so the newly shown field is laid out.
                StartCoroutine(ForceLayoutUpdateNextFrame());
            }

            InitializeColorableItems();

            active = true;

            Debug.Log("Open ColoringUIManager-2: Selected Items Count: " + ColoringObjSelectionManager.Instance.GetSelectedItemCount().ToString());
        }
    }

    public void CloseColoringUIManager()
    {
        if (active)
        {
            Debug.Log("Close ColoringUIManager-1: Selected Items Count: " + ColoringObjSelectionManager.Instance.GetSelectedItemCount().ToString());

            RemoveButtonListeners();

            ClearSelectedObjects();

            // The picker is cancelled only when it is actually showing, so an unused picker is
            // left alone.
            if (colorPicker.activeInHierarchy)
            {
                ColorPicker.CancelColoring();
            }

            colorAllOptionField.SetActive(false);
            multipleObjectsSelected = false;
            SetCountText(0);

            // Rows are destroyed before the panel is hidden.
            DestroyUIComponents();
            SetCanvasGroup(canvasGroup, false);
            active = false;

            Debug.Log("Close ColoringUIManager-5: Selected Items Count: " + ColoringObjSelectionManager.Instance.GetSelectedItemCount().ToString());
        }
    }

    private void OnCloseUIWindow(object obj)
    {
        CloseColoringUIManager();
    }

    private void AddButtonListeners()
    {
        backButton.onClick.AddListener(ToggleBackButton);
        resetAllButton.onClick.AddListener(ToggleResetAllButton);
        finishButton.onClick.AddListener(ToggleFinishButton);
    }

    private void RemoveButtonListeners()
    {
        backButton.onClick.RemoveAllListeners();
        resetAllButton.onClick.RemoveAllListeners();
        finishButton.onClick.RemoveAllListeners();
    }

    private void InitializeColorableItems()
    {
        // Works on the manager's live dictionary, so rows follow its enumeration order.
        Dictionary<int, GameObject> selectedObjects = ColoringObjSelectionManager.Instance.GetSelectedItemsDict();
        PrintSelectedObjects(selectedObjects);

        foreach(KeyValuePair<int, GameObject> item in selectedObjects)
        {
            int instanceID = item.Key;
            GameObject selectedObject = item.Value;

            // The separator comes before each row, so the first row is preceded by a separator
            // too.
            InstantiateSeparatorLine();
            GameObject colorableItem = Instantiate(ColorableObjectPrefab, contentArea);
            UIColorableObject uiColorableObject = colorableItem.GetComponent<UIColorableObject>();
            uiColorableObject.InitializeUIColorableObject(selectedObject);

            // Add throws on a repeated key. Keys come from a dictionary, and this one is cleared
            // on every close, so they cannot repeat.
            UIColorableObjectsDict.Add(instanceID, uiColorableObject);
        }

        StartCoroutine(ForceLayoutUpdateNextFrame());
    }

    private void GatherSelectedObjects()
    {
        selectedObjectCount = ColoringObjSelectionManager.Instance.GetSelectedItemCount();
        Debug.Log("Number of selected Objects: " + selectedObjectCount.ToString());
    }

    private void PrintSelectedObjects(Dictionary<int, GameObject> dict)
    {
        Debug.Log($"Printing all Selected Objects...");

        foreach (KeyValuePair<int, GameObject> kvp in dict)
        {
            Debug.Log($"Key: {kvp.Key}, Object: {kvp.Value.name}");
        }
    }

    private void ClearSelectedObjects()
    {
        // Only the count is reset; the manager's selection itself is left untouched here.
        selectedObjectCount = 0;
    }

    private void DestroyUIComponents()
    {
        // SetupColorPicker can parent the picker under a row, so it is moved back to the
        // colour-all field first, or destroying that row would destroy the picker too.
        colorPicker.transform.SetParent(colorAllOptionField.transform);

        foreach (KeyValuePair<int, UIColorableObject> item in UIColorableObjectsDict)
        {
            UIColorableObject uiColorableObject = item.Value;

            uiColorableObject.DestroyUIComponents();
            // Every selected object must carry a ColorableObject, or closing throws here.
            uiColorableObject.GetSelectedItem().GetComponent<ColorableObject>().Clear();
            Destroy(uiColorableObject.gameObject);
        }
        UIColorableObjectsDict.Clear();

        foreach(GameObject instantiatedSeperatorLine in instantiatedSeparatorLines)
        {
            Destroy(instantiatedSeperatorLine);
        }
        instantiatedSeparatorLines.Clear();
    }

    public override void ColorItem(Color color, bool reset = false, bool temporaryColoring = false)
    {
        bool isTmpColoring = temporaryColoring;

        // A reset overrides temporary colouring. For example, a call with reset true and
        // temporaryColoring true reaches every row as reset true and temporary false, so the reset
        // is committed.
        if (temporaryColoring & reset)
        {
            isTmpColoring = false;
        }

        foreach (KeyValuePair<int, UIColorableObject> item in UIColorableObjectsDict)
        {
            UIColorableObject uiColorableObject = item.Value;
            uiColorableObject.ColorItem(color, reset, isTmpColoring);
        }
    }

    private void ResetAllObjectColors()
    {
        foreach (KeyValuePair<int, UIColorableObject> item in UIColorableObjectsDict)
        {
            UIColorableObject uiColorableObject = item.Value;
            // Sends white with reset set. How a row uses the colour when resetting is up to
            // UIColorableObject.
            uiColorableObject.ColorItem(Color.white, true);
        }
    }

    private void ToggleBackButton()
    {
        UIColoringObjSelectionMenu.Instance.SwitchToSelectionMenu();
    }

    private void ToggleResetAllButton()
    {
        ResetAllObjectColors();
    }

    private void ToggleFinishButton()
    {
        // Dispatched first, so parts that listen for FinishColoring commit their pending previews
        // before the menus are toggled and the game state changes.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.FinishColoring, null);

        UIColoringObjSelectionMenu.Instance.ToggleUIColoringObjSelectionMenu();

        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
        AssetLibraryUIManager.Instance.ToggleAssetLibraryUI();
    }

    /// <summary>
    /// This overload warns when the component is missing, while the CanvasGroup overload below does
    /// nothing on null.
    /// </summary>
    private void SetCanvasGroup(GameObject obj, bool state)
    {
        CanvasGroup content = obj.GetComponent<CanvasGroup>();
        if (content != null)
        {
            content.alpha = state ? 1f : 0f;
            content.interactable = state;
            content.blocksRaycasts = state;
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
                canvas.alpha = state ? 1f : 0f;
                canvas.interactable = state;
                canvas.blocksRaycasts = state;
            }
    }

    private void SetCountText(int count)
    {
        // The label text is fixed, and the count is appended, so 3 gives "Ausgewählt: 3".
        countText.text = "Ausgewählt: " + count.ToString();
    }

    public GameObject GetColorPicker()
    {
        return colorPicker;
    }

    private void InstantiateSeparatorLine()
    {
        GameObject instantiatedSeparatorLine = Instantiate(separatorLine, contentArea);

        instantiatedSeparatorLines.Add(instantiatedSeparatorLine);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public GameObject GetColorablePartPrefab() { return ColorablePartPrefab; }
    public GameObject GetColorablePartCollectionPrefab() { return ColorablePartCollectionPrefab; }
    /// <summary>
    /// Looks the RectTransform up again on every call.
    /// </summary>
    public RectTransform GetColorAllOptionField() { return colorAllOptionField.GetComponent<RectTransform>(); }
    public RectTransform GetContentArea() { return contentArea; }
}
