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

        private Transform shownAnchor;

        private void Awake()
        {
            Instance = this;
            tooltip.SetActive(false);
        }

        public void Show(Transform anchor)
        {
            shownAnchor = anchor;
            tooltip.transform.SetPositionAndRotation(anchor.position, anchor.rotation);
            tooltip.SetActive(true);
        }

        public void Hide()
        {
            tooltip.SetActive(false);
        }

        /// <summary>True while the tooltip is shown at that anchor.</summary>
        public bool IsShownAt(Transform anchor)
        {
            return tooltip.activeSelf && shownAnchor == anchor;
        }
    }
}
