using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Cursor tooltip shown over clickable scene objects, at the object's tooltip anchor.
    /// </summary>
    public class MouseTooltipManager : MonoBehaviour
    {
        public static MouseTooltipManager Instance;

        [Tooltip("World-space tooltip moved to the hovered object's anchor.")]
        [SerializeField] private GameObject tooltip;

        private void Awake()
        {
            Instance = this;
            tooltip.SetActive(false);
        }

        public void Show(Transform anchor)
        {
            tooltip.transform.SetPositionAndRotation(anchor.position, anchor.rotation);
            tooltip.SetActive(true);
        }

        public void Hide()
        {
            tooltip.SetActive(false);
        }
    }
}
