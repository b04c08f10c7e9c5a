/*
 * Tweens its object to 1.1 times its starting scale over 0.2 seconds while the pointer hovers, and
 * back when the pointer leaves.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _Miveno.Scripts.AssetLibrary
{
    public class HoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Vector3 originalScale;
        private float scaleFactor = 1.1f;
        private float duration = 0.2f; // Animation duration

        private void Start()
        {
            // Captured once so both tweens aim at this baseline, not at a scale caught mid-tween.
            originalScale = transform.localScale;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            transform.DOScale(originalScale * scaleFactor, duration);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            transform.DOScale(originalScale, duration);
        }
    }
}
