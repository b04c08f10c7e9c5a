using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// One preset team row inside <see cref="TeamTabController"/>'s scroll list:
    /// thumbnail, display name, and a click callback.
    ///
    /// Expected prefab:
    ///   Thumbnail: Image — assign "Thumbnail"
    ///   Label: TMP_Text — assign "Label" (optional)
    ///   Root Button: Button — assign root
    /// </summary>
    public class TeamEntryButton : MonoBehaviour
    {
        [SerializeField] private Image thumbnail;
        [SerializeField] private TMP_Text label;
        [SerializeField] private Button button;

        public void Bind(Sprite icon, string displayName, System.Action onClick)
        {
            if (thumbnail != null)
                thumbnail.sprite = icon;

            if (label != null)
                label.text = displayName;

            if (button != null)
            {
                // Rows may be rebound, so old listeners are removed first to keep a click from
                // firing several callbacks.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => onClick?.Invoke());
            }
        }
    }
}
