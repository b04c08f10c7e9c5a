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
        }
    }
}
