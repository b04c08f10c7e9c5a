/*
 * Builds and drives one object's row in the coloring window. It copies the object's preview image
 * from the asset library UI and shows its name. When the object's ColorableObject reports two or
 * more colorable parts, it spawns hidden rows into ColoringUIManager's content area: one row per
 * part, or a collection row for each category holding several parts. InitializeUIColorableObject
 * must run first, because it sets selectedItem and fills UIColorableParts, which ColorItem,
 * ToggleDetailedView and DestroyUIComponents then walk. ColorItem sends the color straight to the
 * ColorableObject when no part rows exist, and otherwise to each part or collection row.
 */
using System.Collections.Generic;
using _Miveno.Scripts.AssetLibrary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

public class UIColorableObject : UIColorableItem
{
    /// <summary>
    /// Parent for the copied preview image; PreviewImagePosition places the copy relative to it.
    /// </summary>
    [SerializeField] private Transform content;
    [SerializeField] private TextMeshProUGUI objectNameText;
    [SerializeField] private Button detailedViewButton;
    [SerializeField] private GameObject detailUpArrow;
    [SerializeField] private GameObject detailDownArrow;
    [SerializeField] private Button resetButton;

    /// <summary>
    /// Copy of the asset library preview, created in CreatePreviewImage; stays null when no
    /// matching preview is found.
    /// </summary>
    private GameObject preview;
    
    /// <summary>
    /// Holds only top-level rows: single part rows and collection rows. A collection's member rows
    /// are tracked by the collection itself, not here.
    /// </summary>
    private List<GameObject> UIColorableParts = new List<GameObject>();
    private bool detailedViewActive = false;
    /// <summary>
    /// Limits the extra layout pass in ToggleDetailedView to the first time this row is toggled.
    /// </summary>
    private bool isFirstDraw = true;

    /// <summary>
    /// The three values below center the preview's anchors and pivot, then place it 215 units left
    /// of the content's center at 90 by 90.
    /// </summary>
    private Vector3 previewPosition = new Vector3(-215f, 0f, 0f);
    private Vector2 previewSize = new Vector2(90f, 90f);
    private Vector2 previewAnchorAndPivot = new Vector2(0.5f, 0.5f);

    #region public
    /// <summary>
    /// Runs the base setup, then wires the toggle button, which is the only caller of
    /// ToggleDetailedView; without the button, the part rows of this object cannot be shown.
    /// </summary>
    private void Awake()
    {
        base.Awake();
        
        if (detailedViewButton != null)
        {
            detailedViewButton.onClick.AddListener(ToggleDetailedView);
        }
        else
        {
            Debug.LogWarning("UIColorableObject: detailedViewButton is not assigned.");
        }
    } 

    /// <summary>
    /// Reset takes precedence over temporary coloring: when both flags are set, the part rows
    /// receive temp as false and perform a reset.
    /// </summary>
    public override void ColorItem(Color color, bool reset = false, bool temporaryColoring = false)
    {
        bool temp = temporaryColoring;
        if (temporaryColoring && reset)
        {
            temp = false;
        }
        
        // No rows are built when the object has fewer than two parts or initialization stopped
        // early, so the color goes directly to the ColorableObject on selectedItem.
        if (UIColorableParts.Count == 0) //object contains only 1 material
        {
            if (selectedItem.TryGetComponent<ColorableObject>(out ColorableObject colorableObject))
            {
                colorableObject.ColorItem(color, reset, temporaryColoring);
            }
            else
            {
                Debug.LogError("UIColorableObject: attached selectedItem does not contain a ColorableObject component!");
            }
        }
        
        // With part rows, each top-level row receives the color; collection rows pass it on to
        // their member rows.
        foreach (GameObject part in UIColorableParts)
        {
            //resetting children in ColorablePartCollection
            if (part.TryGetComponent<UIColorablePartCollection>(
                    out UIColorablePartCollection colorablePartCollection))
            {
                // Structural categories are skipped when applying a color but still included on
                // reset. For example, coloring red leaves a Basis row unchanged, while ResetColor
                // still reaches that row.
                bool isColorable = IsColorableCategory(colorablePartCollection.collectionCategory) || reset;
                if (isColorable)
                {
                    colorablePartCollection.ColorItem(color, reset, temp);
                }
            }
            else if (part.TryGetComponent<UIColorablePart>(out UIColorablePart singlePart))
            {
                ObjectMeshPartName category = singlePart.GetCategory();
                bool isColorable = IsColorableCategory(category) || reset;
                if (isColorable)
                {
                    singlePart.ColorItem(color, reset, temp);

                }
            }
            else
            {
                Debug.LogError($"UIColorableObject with selected Item {selectedItem.name} contains an invalid gameObject in UIColorableParts that is neither a UIColorablePart or UIColorablePartCollection");
            }
        }
    }
    
    /// <summary>
    /// On the part-row path the white is never applied, because with reset set UIColorablePart
    /// calls ColorablePart.ResetColor instead of using the color.
    /// </summary>
    public void ResetColor()
    {
        ColorItem(Color.white, true);
    }
    
    /// <summary>
    /// Returns false only for Gestell, Strebe and Basis; every other category accepts colors.
    /// </summary>
    private bool IsColorableCategory(ObjectMeshPartName category)
    {
        return category != ObjectMeshPartName.Gestell && category != ObjectMeshPartName.Strebe && category != ObjectMeshPartName.Basis;
    }

    /// <summary>
    /// The order of steps matters: selectedItem is set, the preview and name are built, and Init
    /// runs before the part count is read. Returning early on a missing ColorableObject or a
    /// missing ColoringUIManager leaves the preview in place, builds no rows and skips the layout
    /// pass at the end.
    /// </summary>
    public void InitializeUIColorableObject(GameObject obj)
    {
        if (obj == null)
        {
            Debug.LogError("UIColorableObject: InitializeUIColorableObject received null obj.");
            return;
        }

        selectedItem = obj;
        // Besides returning the preview path, this call also fills objectNameText when the object
        // has an AssetLibraryObject.
        string previewImgName = GetPreviewImageName(selectedItem);
        
        CreatePreviewImage(previewImgName);
        
        ColorableObject selectedColorableObj = selectedItem.GetComponent<ColorableObject>();
        if (selectedColorableObj == null)
        {
            Debug.LogWarning("UIColorableObject: Corresponding GameObject does not have ColorableObject Component");
            return;
        }

        
        //Getting the ColorablePart List after initialization
        selectedColorableObj.Init();
        // With one part or none, no rows are built, the toggle button is hidden, and ColorItem
        // takes the single-object path.
        if (selectedColorableObj.GetColorablePartsAmount() >= 2)
        {
            if (ColoringUIManager.Instance == null)
            {
                return;
            }
            GameObject uiColorablePartPrefab = ColoringUIManager.Instance.GetColorablePartPrefab();
            Transform contentArea = ColoringUIManager.Instance.GetContentArea();
            // If the prefab or the content area is missing, no rows are built but the toggle
            // button remains visible.
            if (uiColorablePartPrefab != null && contentArea != null)
            {
                Debug.Log("ContainsPartCollection: " + selectedColorableObj.ContainsPartCollection());
                //has part of collection
                if (selectedColorableObj.ContainsPartCollection())
                {
                    InstantiateUIColorablePartsWithCollection(selectedColorableObj, uiColorablePartPrefab, contentArea);
                }
                else
                {
                    InstantiateUIColorableParts(selectedColorableObj.colorableParts, uiColorablePartPrefab, contentArea);
                }
            }
        }
        else
        {
            detailedViewButton.gameObject.SetActive(false);
        }

        // Runs the base class's ForceLayoutUpdateNextFrame once the rows exist.
        StartCoroutine(ForceLayoutUpdateNextFrame());
    }

    /// <summary>
    /// Creates one row per non-null part under parent. Each row hides itself in
    /// InitializeUIColorabePart, and a row is tracked only if its instance carries a
    /// UIColorablePart.
    /// </summary>
    private void InstantiateUIColorableParts(List<ColorablePart> colorablePartsList, GameObject prefab, Transform parent)
    {
        foreach (ColorablePart colorablePart in colorablePartsList)
        {
            if (colorablePart == null)
            {
                Debug.LogWarning("UIColorableObject: colorablePart in list is null, skipping.");
                continue;
            }

            GameObject uiColorablePart = Instantiate(prefab, parent);
            UIColorablePart script = uiColorablePart.GetComponent<UIColorablePart>();
            if (script != null)
            {
                script.InitializeUIColorabePart(colorablePart);
                UIColorableParts.Add(uiColorablePart);
            }

        }
    }

    /// <summary>
    /// For each category in colorablePartsCollections, a category with two or more parts gets a
    /// collection row plus one member row per part, all under the same parent. A category with a
    /// single part gets a plain row. For example, three parts in one category and one part in
    /// another yield a collection row, three member rows and one plain row, with two entries added
    /// to UIColorableParts.
    /// </summary>
    private void InstantiateUIColorablePartsWithCollection(ColorableObject colorableObject, GameObject uiColorablePartPrefab, Transform parent)
    {
        GameObject uiCollectionPrefab = ColoringUIManager.Instance.GetColorablePartCollectionPrefab();

        //collection category
        foreach (var collection in colorableObject.colorablePartsCollections)
        {
            List<ColorablePart> collectionList = collection.Value;
            
            if (collectionList == null)
            {
                Debug.LogWarning("UIColorableObject: Collection in colorablePartsCollections is null, skipping.");
                continue;
            }

            //category contains more than 1 entry --> create collection
            if (collectionList.Count >= 2)
            {
                GameObject uiCollectionObj = Instantiate(uiCollectionPrefab, parent);
                // Starts hidden like the part rows; ToggleDetailedView shows it.
                uiCollectionObj.SetActive(false);
                UIColorableParts.Add(uiCollectionObj);
                var uiColorablePartCollection = uiCollectionObj.GetComponent<UIColorablePartCollection>();
                List<UIColorablePart> uiParts = new List<UIColorablePart>();
                
                //initialize UI for each part in collection
                foreach (var part in collectionList)
                {
                    if (part == null)
                    {
                        Debug.LogWarning("UIColorableObject: colorablePart in collection is null, skipping.");
                        continue;
                    }

                    var uiObj = Instantiate(uiColorablePartPrefab, parent);
                    UIColorablePart uiScript = uiObj.GetComponent<UIColorablePart>();
                    if (uiScript != null)
                    {
                        uiScript.InitializeUIColorabePart(part);
                        // Marks the row as a member and shrinks its color button and shifts its
                        // name label to indent it under the collection.
                        uiScript.SetAsPartOfCollection(uiCollectionObj);
                        uiParts.Add(uiScript);
                    }
                }
                //initialize collection with all part items
                uiColorablePartCollection.Init(uiParts, collection.Key);
            }
            //category contains one entry --> just create the part UI
            else
            {
                // A single-part category is handled as a plain top-level row, so the shared
                // category is not shown for it.
                InstantiateUIColorableParts(collection.Value, uiColorablePartPrefab, parent);
            }
            
        }
    }
    
    /// <summary>
    /// Builds the hierarchy path of the matching preview in the asset library scroll view. The
    /// "(Clone)" suffix is stripped so an instantiated object matches its prefab's preview name.
    /// For example, "Lamp(Clone)" in Raumdesign_Objekte gives
    /// ".../RaumdesignObjekteContent/Lamp_Preview"; any other category uses
    /// MaterialienObjekteContent. Without an AssetLibraryObject, the bare name is returned and the
    /// name text is not set.
    /// </summary>
    private string GetPreviewImageName(GameObject obj)
    {
        if (obj == null)
        {
            Debug.LogError("UIColorableObject: GetPreviewImageName received null obj.");
            return string.Empty;
        }

        AssetLibraryObject assetLibraryObj = obj.GetComponent<AssetLibraryObject>();

        if (assetLibraryObj == null)
        {
            Debug.LogWarning("UIColorableObject: obj does not have AssetLibraryObject component. Using obj.name as fallback.");
            return obj.name;
        }

        var name = obj.name.Replace("(Clone)", "");
        SetObjectNameText(assetLibraryObj.DisplayName, name);
        
        string category = assetLibraryObj.assetLibraryCategory == AssetLibraryCategory.Raumdesign_Objekte ? "RaumdesignObjekteContent" : "MaterialienObjekteContent";

        return "UI/UI Canvas/AssetLibraryUI/AssetLibraryUIWindow/Background/Scroll View/Viewport/" + 
               category + "/" + name + "_Preview";
    }

    private void SetObjectNameText(string assetDisplayName, string gameObjectName)
    {
        // IsNullOrEmpty here is the WebSocketSharp string extension; the GameObject name is used
        // whenever no display name is given.
        objectNameText.text = assetDisplayName.IsNullOrEmpty() ? gameObjectName : assetDisplayName;
    }

    /// <summary>
    /// Generating a Preview Image of the Object from the Asset Library UI
    /// </summary>
    /// <param name="name">the name of the prefabs corresponding preview image object</param>
    private void CreatePreviewImage(string name)
    {
        // GameObject.Find returns only active objects, so the preview is found only while the
        // asset library entry is active in the hierarchy.
        GameObject previewImg = GameObject.Find(name);
        if (previewImg != null)
        {
            // The original preview stays in the asset library; only this copy is changed below.
            preview = Instantiate(previewImg, content);
            if (preview == null)
            {
                Debug.LogError("UIColorableObject: Failed to instantiate preview object.");
                return;
            }

            //destroy hover effect in preview image
            if (preview.TryGetComponent<HoverEffect>(out HoverEffect hoverEffect))
            {
                // Removes the hover effect and disables the button on the copy so it doesn't react
                // as a library entry would.
                Destroy(hoverEffect);
            }
            
            //disable button component
            if (preview.TryGetComponent<Button>(out Button button))
            {
                button.enabled = false;
            }

            PreviewImagePosition(preview);
            
        }
        else
        {
            Debug.LogWarning($"Preview object '{name}' not found in hierarchy.");
        }
    }

    /// <summary>
    /// Anchors and pivot are set to the center before localPosition, so the offset and size are
    /// measured from the content's center.
    /// </summary>
    private void PreviewImagePosition(GameObject previewImg)
    {
        RectTransform rectTransform = previewImg.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            rectTransform.anchorMax = previewAnchorAndPivot;
            rectTransform.anchorMin = previewAnchorAndPivot;
            rectTransform.pivot = previewAnchorAndPivot;
            rectTransform.localPosition = previewPosition;
            rectTransform.sizeDelta = previewSize;
        }
        else
        {
            Debug.LogWarning("UIColorableObject: object does not contain a RectTransform component.");
        }
    }

    /// <summary>
    /// A collection row first destroys its member rows, which are not listed here, and then itself.
    /// The list is cleared so later toggles and colorings don't touch destroyed rows.
    /// </summary>
    public void DestroyUIComponents()
    {
        foreach (var part in UIColorableParts)
        {
            if (part.TryGetComponent<UIColorablePartCollection>(out UIColorablePartCollection collectionScript))
            {
                collectionScript.DestroyUIComponents();
                Destroy(collectionScript.gameObject);
            }
            else if(part.TryGetComponent<UIColorablePart>(out UIColorablePart partScript))
            {
                Destroy(partScript.gameObject);
            }
        }
        
        UIColorableParts.Clear();
    }
    #endregion

    
    #region private
    /// <summary>
    /// When either arrow is missing, the method does nothing, and the rows' visibility and state
    /// are left unchanged.
    /// </summary>
    private void ToggleDetailedView()
    {
        if (detailUpArrow == null || detailDownArrow == null)
        {
            return;
        }

        detailedViewActive = !detailedViewActive;
        detailUpArrow.SetActive(detailedViewActive);
        detailDownArrow.SetActive(!detailedViewActive);
        
        foreach (var part in UIColorableParts)
        {
            if (part != null)
            {
                // A collection's member rows are not listed, so an expanded collection is collapsed
                // first to hide them too.
                if (!detailedViewActive && part.TryGetComponent(out UIColorablePartCollection collection))
                {
                    collection.CollapseDetailedView();
                }
                // Here part is a GameObject, so this is GameObject.SetActive and not
                // UIColorablePart.SetActive; no per-row layout pass is started.
                part.SetActive(detailedViewActive);
            }
            else
            {
                Debug.LogWarning("UIColorableObject: UIColorablePart in list is null.");
            }
        }
        
        // The state starts collapsed, so the first toggle is always an expansion.
        if (isFirstDraw)
        {
            //fix layout size glitch upon opening the menu
            StartCoroutine(ForceLayoutUpdateNextFrame());
            isFirstDraw = false;
        }
    }
    #endregion
}
