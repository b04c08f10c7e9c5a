/*
 * One row in the coloring window bound to a single ColorablePart. InitializeUIColorabePart links
 * the row to the part's GameObject, shows the part name and hides the row; ColorItem then applies
 * a reset, temporary or permanent color to that part. SetAsPartOfCollection restyles the row when
 * a collection row owns it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIColorablePart : UIColorableItem
{
    [SerializeField] private TextMeshProUGUI partNameText;
    [SerializeField] private Button resetButton;
    /// <summary>
    /// Reset wins over temporary and temporary wins over permanent, so exactly one ColorablePart
    /// call is made for each invocation.
    /// </summary>
    public override void ColorItem(Color color, bool reset = false, bool temporaryColoring = false)
    {
        bool temp = temporaryColoring;
        if (temporaryColoring && reset)
        {
            temp = false;
        }
        
        ColorablePart colorablePart = selectedItem.GetComponent<ColorablePart>();
        if (reset)
        {
            colorablePart.ResetColor();
        }
        else if (temp)
        {
            colorablePart.TemporaryColoring(color);
        }
        else
        {
            colorablePart.SetColor(color);
        }
    }

    public void ResetColor()
    {
        ColorItem(Color.white, true);
    }

    public void InitializeUIColorabePart(ColorablePart colorablePart)
    {
        selectedItem = colorablePart.gameObject;
        partNameText.text = colorablePart.GetPartName();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Showing the row also schedules a layout pass for the next frame; hiding does not.
    /// </summary>
    public void SetActive(bool state)
    {
        if (state)
        {
            gameObject.SetActive(true);
            StartCoroutine(ForceLayoutUpdateNextFrame());
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private bool isPartOfCollection = false;
    private GameObject collectionObject;
    public bool IsPartOfCollection()
    {
        return isPartOfCollection;
    }
    public void SetAsPartOfCollection(GameObject collectionObj)
    {
        isPartOfCollection = true;
        collectionObject = collectionObj;
        //Resize child elements for collection
        colorPickerButton.gameObject.GetComponent<RectTransform>().localScale = new Vector3(0.68f, 0.68f, 0.68f);
        partNameText.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(-130, 0, 0);
    }
    
    /// <summary>
    /// Reads the category from the ColorablePart on selectedItem, so it only works after
    /// InitializeUIColorabePart.
    /// </summary>
    public ObjectMeshPartName GetCategory()
    {
        return selectedItem.GetComponent<ColorablePart>().GetPartNameEnum();
    }
}
