using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Cursor tooltip shown over clickable scene objects, at the object's tooltip anchor.
    /// </summary>
    public class MouseTooltipManager : MonoBehaviour
    {
        public static MouseTooltipManager Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void Show(Transform anchor)
        {
        }

        public void Hide()
        {
        }
    }
}
