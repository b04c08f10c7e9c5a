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
                    // The wall sends its states to the menu's buttons.
                    EditableRoundedWall wall = editedObject.GetComponent<EditableRoundedWall>();
                    if (wall != null)
                    {
                        wall.SendButtonUpdate();
                    }
                    break;
            }
        }
    }
}
