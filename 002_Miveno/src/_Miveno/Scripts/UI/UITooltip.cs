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
        
        /// <summary>
        /// Only the alpha and interactable flag change; raycast blocking is left as set in the
        /// prefab.
        /// </summary>
        public void ToggleTooltip(bool state)
        {
            CanvasGroup canvas = GetComponent<CanvasGroup>();
            if (state)
            {
                canvas.alpha = 1;
                canvas.interactable = true;
            }
            else
            {
                canvas.alpha = 0;
                canvas.interactable = false;
            }
        }
    }
}
