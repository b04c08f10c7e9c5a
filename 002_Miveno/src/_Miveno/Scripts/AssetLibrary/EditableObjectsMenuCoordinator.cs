using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Opens the editing menu that belongs to an editable object.
    /// </summary>
    public class EditableObjectsMenuCoordinator : MonoBehaviour
    {
        public static EditableObjectsMenuCoordinator Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void OpenEditingMenu(EditableObjectID editID, GameObject editedObject)
        {
            switch (editID)
            {
                case EditableObjectID.RoundedWall:
                    if (!EO_RoundedWallUIManager.Instance.Active)
                    {
                        EO_RoundedWallUIManager.Instance.ToggleMenu();
                    }
                    // The menu edits this wall, which sends its states to the menu's buttons.
                    EditableRoundedWall wall = editedObject.GetComponent<EditableRoundedWall>();
                    if (wall != null)
                    {
                        EO_RoundedWallUIManager.Instance.roundedWall = wall;
                        wall.SendButtonUpdate();
                    }
                    break;
            }
        }
    }
}
