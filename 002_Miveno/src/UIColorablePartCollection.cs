using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI component to control a collection of UIColorableParts in the Coloring UI Windows 
/// </summary>
public class UIColorablePartCollection : UIColorableItem
{
    private List<UIColorablePart> UIColorablePartsInCollection = new List<UIColorablePart>();
    private bool isFirstDraw = true;

    [SerializeField] private TextMeshProUGUI categoryNameText;
    [SerializeField] private Button detailedViewButton;
    [SerializeField] private GameObject detailUpArrow;
    [SerializeField] private GameObject detailDownArrow;
    
    [SerializeField] private Button resetButton;
    private bool detailedViewActive = false;

    public ObjectMeshPartName collectionCategory { get; private set; }
    
    /// <summary>
    /// Applies the same reset-beats-temporary rule, then forwards to every member row.
    /// </summary>
    public override void ColorItem(Color color, bool reset = false, bool temporaryColoring = false)
    {
        bool temp = temporaryColoring;
        if (temporaryColoring && reset)
        {
            temp = false;
        }
        
        foreach (var part in UIColorablePartsInCollection)
        {
            part.ColorItem(color, reset, temp);
        }
    }

    /// <summary>
    /// Replaces the member list and adds a detail listener on each call, so it is meant to run once
    /// per collection.
    /// </summary>
    public void Init(List<UIColorablePart> parts, ObjectMeshPartName category)
    {
        UIColorablePartsInCollection = parts;
        collectionCategory = category;
        Debug.Log("Category: " + category);

        //set category name text and listener for detailed view button
        categoryNameText.text = category.ToString();
        detailedViewButton.onClick.AddListener(ToggleDetailedView);
    }
    
    public void ResetColor()
    {
        ColorItem(Color.white, true);
    }
    

    //Destroy UI allocation of UIColorableParts in Collection
    public void DestroyUIComponents()
    {
        foreach (UIColorablePart item in UIColorablePartsInCollection)
        {
            Destroy(item.gameObject);
        }
        UIColorablePartsInCollection.Clear();
    }
    
    /// <summary>
    /// Hides the member rows if they are shown (the object row above is collapsing).
    /// </summary>
    public void CollapseDetailedView()
    {
        if (detailedViewActive)
        {
            ToggleDetailedView();
        }
    }

    #region private
    private void ToggleDetailedView()
    {
        if (detailUpArrow == null || detailDownArrow == null)
        {
            return;
        }

        detailedViewActive = !detailedViewActive;
        detailUpArrow.SetActive(detailedViewActive);
        detailDownArrow.SetActive(!detailedViewActive);
        
        foreach (UIColorablePart part in UIColorablePartsInCollection)
        {
            if (part != null)
            {
                // Shows member rows directly, bypassing UIColorablePart.SetActive and its delayed
                // layout refresh; the first-draw refresh below covers it.
                part.gameObject.SetActive(detailedViewActive);
            }
            else
            {
                Debug.LogWarning("UIColorableObject: UIColorablePart in list is null.");
            }
        }
        
        if (isFirstDraw)
        {
            //fix layout size glitch upon opening the menu
            StartCoroutine(ForceLayoutUpdateNextFrame());
            isFirstDraw = false;
        }
    }
    #endregion

    /// <summary>
    /// The first member stands for the whole collection; an empty collection throws here.
    /// </summary>
    public override GameObject GetSelectedItem()
    {
        Debug.Log("Returning first item from collection");
        return UIColorablePartsInCollection[0].gameObject; //use the first element for selection
    }
}
