/*
 * Base for panel entries that can open the one shared colour picker. Every enabled item subscribes
 * to ColoringUIManager.OnColorPickerButtonClicked, so one button press broadcasts the pressing
 * item's instance ID to all items. The matching item opens or closes the picker, and the others
 * only mark themselves closed. Opening moves the picker under the item, or under the colour-all
 * field for the manager, and hands the item to ColorPicker.Activate. The item then receives
 * colours through ColorItem.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class UIColorableItem : MonoBehaviour
{
    protected int myInstanceID;

    protected GameObject selectedItem;

    [SerializeField] protected Button colorPickerButton;

    protected bool colorPickerOpen;

    protected void Awake()
    {
        // This is the component's own ID, which identifies the item in the broadcast.
        myInstanceID = GetInstanceID();

        colorPickerButton.onClick.AddListener(OnClickColorPickerButton);
    }

    protected void OnClickColorPickerButton()
    {
        // Every enabled item receives this, including this one.
        ColoringUIManager.OnColorPickerButtonClicked.Invoke(myInstanceID);
    }

    protected void ToggleColorPicker(int id)
    {
        GameObject colorPicker = ColoringUIManager.Instance.GetColorPicker();

        if (id != myInstanceID)
        {
            // The other item takes the picker over, so this one only drops its flag and leaves the
            // picker where it is.
            if (colorPickerOpen)
            {
                colorPickerOpen = false;
            }
        }
        else
        {
            if (colorPickerOpen)
            {
                colorPickerOpen = false;
                // Pressing the same button again closes the picker and cancels the colouring in
                // progress.
                ColorPicker.CancelColoring();
                StartCoroutine(ForceLayoutUpdateNextFrame());
            }
            else
            {
                SetupColorPicker(colorPicker);
            }
        }

        StartCoroutine(ForceLayoutUpdateNextFrame());
    }

    protected void SetupColorPicker(GameObject colorPicker)
    {
        Transform newParent = this.transform;
        ColoringUIManager coloringUIManager;
        // The manager is itself an item, so its picker goes into the colour-all field rather than
        // under the panel.
        if (gameObject.TryGetComponent<ColoringUIManager>(out coloringUIManager))
        {
            newParent = coloringUIManager.GetColorAllOptionField();
        }

        colorPicker.transform.SetParent(newParent);

        StartCoroutine(ActivateNextFrame(colorPicker));
        colorPicker.SetActive(true);

        colorPickerOpen = true;

        StartCoroutine(ForceLayoutUpdateNextFrame());

        // Hands this item to the picker so chosen colours come back through ColorItem.
        colorPicker.GetComponent<ColorPicker>().Activate(this);
    }

    protected void OnEnable()
    {
        ColoringUIManager.OnColorPickerButtonClicked += ToggleColorPicker;
    }

    protected void OnDisable()
    {
        ColoringUIManager.OnColorPickerButtonClicked -= ToggleColorPicker;
    }

    protected IEnumerator ActivateNextFrame(GameObject obj)
    {
        yield return null;
        obj.SetActive(true);
    }

    public void UpdateLayout()
    {
        StartCoroutine(ForceLayoutUpdateNextFrame());
    }

    public IEnumerator ForceLayoutUpdateNextFrame()
    {
        yield return null;
        LayoutRebuild();
    }

    protected void LayoutRebuild()
    {
        // Rebuilds the whole shared content area, since one item's picker changes the height of
        // everything below it.
        LayoutRebuilder.ForceRebuildLayoutImmediate(ColoringUIManager.Instance.GetContentArea());
    }

    public virtual GameObject GetSelectedItem()
    {
        return selectedItem;
    }

    public abstract void ColorItem(Color color, bool reset = false, bool temporaryColoring = false);
}
