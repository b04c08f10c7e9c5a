/*
 * Tracks which scene objects are picked for colouring and which show an outline, both keyed by
 * instance ID, and keeps the selection menu's entries in step with the selection. Outlines are
 * handled at two depths. DisableOutlineOnObjects only switches Outline components off and keeps
 * the objects tracked. RemoveOutlineFromObject and RemoveOutlineFromObjects destroy the
 * components, reset the object's colouring state and forget the object. UIMenuClosed tears down
 * both collections, while ClearSelectedItemsList empties the selection but keeps outlined objects
 * tracked for later removal.
 */
using System.Collections.Generic;
using _Miveno.Scripts.AssetLibrary;
using UnityEngine;

public class ColoringObjSelectionManager : MonoBehaviour
{
    public static ColoringObjSelectionManager Instance;

    /// <summary>
    /// The key is the ID the caller passes in, and it must match the ID given to the menu entry.
    /// </summary>
    private Dictionary<int, GameObject> selectedItems = new Dictionary<int, GameObject>();

    /// <summary>
    /// Here the key is always the GameObject's own GetInstanceID.
    /// </summary>
    private Dictionary<int, GameObject> outlinedObjects = new Dictionary<int, GameObject>();

    private bool selectionModeActive;

    [SerializeField] private LayerMask raycastLayerMask;

    [SerializeField] private Transform raumdesignFarbeContentArea;

    void Awake()
    {
        // A plain static assignment, so the last instance to run Awake becomes Instance.
        Instance = this;
    }

    public void ClearSelectedItemsList()
    {
        Debug.Log("DEBUG: Called ClearSelectedItemsList");
        RemoveAllSelectedItemsFromList();
        DisableOutlineOnObjects();
    }

    public void StartColoring()
    {
        RemoveOutlineFromObjects();
    }

    public void AddObjToSelectedItemsList(GameObject selectedObject, int objInstanceID)
    {
        // A duplicate ID only logs an error and leaves the menu unchanged.
        if (!selectedItems.ContainsKey(objInstanceID))
        {
            selectedItems.Add(objInstanceID, selectedObject);

            // The menu entry is added only after the dictionary accepts the object, so the menu
            // and selectedItems stay paired.
            UIColoringObjSelectionMenu.Instance.AddEntryToItemList(selectedObject.name, objInstanceID);

            Debug.Log($"Added item {selectedObject} to list");
        }
        else
        {
            Debug.LogError("ColoringObjSelectionManager: list selectedItems already contains an object with ID " + objInstanceID);
        }
    }

    public void RemoveObjFromSelectedItems(int objInstanceID)
    {
        // An unknown ID logs an error and changes neither the dictionary nor the menu.
        if (selectedItems.ContainsKey(objInstanceID))
        {
            selectedItems.Remove(objInstanceID);

            UIColoringObjSelectionMenu.Instance.RemoveEntryFromItemList(objInstanceID);

            Debug.Log($"Removed item with ID {objInstanceID} from list");
        }
        else
        {
            Debug.LogError("ColoringObjSelectionManager: list selectedItems does not contain an object with ID " + objInstanceID);
        }
    }

    private void RemoveAllSelectedItemsFromList()
    {
        // The keys are copied first because RemoveObjFromSelectedItems removes from selectedItems,
        // and changing a dictionary while enumerating it throws.
        List<int> keys = new List<int>(selectedItems.Keys);
        foreach (int key in keys)
        {
            RemoveObjFromSelectedItems(key);
        }

        selectedItems.Clear();
        Debug.Log("Cleared selectedItems list in ColoringObjSelectionManager.");
    }

    public void AddOutlinedObject(GameObject outlinedObject)
    {
        int id = outlinedObject.GetInstanceID();
        // Adding an object twice is silently ignored.
        if (!outlinedObjects.ContainsKey(id))
        {
            outlinedObjects.Add(id, outlinedObject);
        }
    }

    public void RemoveOutlineFromObject(int id)
    {
        if (outlinedObjects.ContainsKey(id))
        {
            GameObject outlinedObject = outlinedObjects[id];
            // Destroy takes effect at the end of the frame, so the components still exist for the
            // rest of this call.
            var enabledOutlines = outlinedObject.GetComponentsInChildren<Outline>();
            foreach (Outline outline in enabledOutlines)
            {
                Destroy(outline);
            }

            // Every outlined object must carry an AssetLibraryObject, or this line throws.
            outlinedObject.GetComponent<AssetLibraryObject>().ResetAllColoringAndOutlineParameters();

            outlinedObjects.Remove(id);
        }
    }

    private void RemoveOutlineFromObjects()
    {
        // The dictionary is only read inside the loop and emptied afterwards, which avoids
        // changing it during enumeration.
        foreach (KeyValuePair<int, GameObject> entry in outlinedObjects)
        {
            GameObject outlinedObject = entry.Value;
            var enabledOutlines = outlinedObject.GetComponentsInChildren<Outline>();
            foreach (Outline outline in enabledOutlines)
            {
                Destroy(outline);
            }

            outlinedObject.GetComponent<AssetLibraryObject>().ResetAllColoringAndOutlineParameters();
        }

        outlinedObjects.Clear();
    }

    public void DisableOutlineOnObjects()
    {
        foreach (KeyValuePair<int,GameObject> entry in outlinedObjects)
        {
            GameObject outlinedObject = entry.Value;

            AssetLibraryObject libObj = outlinedObject.GetComponent<AssetLibraryObject>();
            // Only objects still flagged as outlined are touched. Their outlines are switched off
            // rather than destroyed, and their entries stay in outlinedObjects.
            if (libObj.GetIsOutlined())
            {
                var enabledOutlines = outlinedObject.GetComponentsInChildren<Outline>();
                foreach (Outline outline in enabledOutlines)
                {
                    outline.enabled = false;
                }

                libObj.ResetOutlineAndSelectedParameters();
            }
        }
    }

    /// <summary>
    /// Returns the live dictionary, so a caller sees later changes and can alter the selection
    /// without the menu being updated.
    /// </summary>
    public Dictionary<int, GameObject> GetSelectedItemsDict()
    {
        return selectedItems;
    }

    public GameObject GetSelectedItemFromDict(int instanceID)
    {
        // A missing ID gives null instead of the KeyNotFoundException an indexer would throw.
        if (!selectedItems.ContainsKey(instanceID))
        {
            return null;
        }

        return selectedItems[instanceID];
    }

    public void SetSelectionModeActive(bool status)
    {
        selectionModeActive = status;
    }

    public bool GetSelectionModeActive()
    {
        return selectionModeActive;
    }

    public int GetSelectedItemCount()
    {
        return selectedItems.Count;
    }

    /// <summary>
    /// Clears outlines first, then removes each selected entry from both the dictionary and the
    /// menu.
    /// </summary>
    public void UIMenuClosed()
    {
        RemoveOutlineFromObjects();
        RemoveAllSelectedItemsFromList();
    }

    private void SetCanvasGroup(GameObject obj, bool state)
    {
        // A state of true shows the group and lets it take input; false hides it and stops it
        // blocking raycasts.
        CanvasGroup content = obj.GetComponent<CanvasGroup>();
        if (content != null)
        {
            content.alpha = state ? 1f : 0f;
            content.interactable = state;
            content.blocksRaycasts = state;
        }
        else
        {
            Debug.Log("Object " + obj.name + " does not contain a Canvas Group component!");
        }
    }
}
