/*
 * Tooltip window whose text callers overwrite and which is shown or hidden through its
 * CanvasGroup.
 */
using TMPro;
using UnityEngine;

namespace _Miveno.Scripts.UI
{
    public class UITooltip : UIWindow
    {
        public TMP_Text value;
    
        public void UpdateTooltipValue(string text)
        {
            value.text = text;
        }
        
        public void ToggleTooltip(bool state)
        {
            // Looked up on each call and must exist; blocksRaycasts is left as it is in both
            // branches.
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (state)
            {
                canvasGroup.alpha = 1;
                canvasGroup.interactable = true;
            }
            else
            {
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
            }
        }
    }
}
