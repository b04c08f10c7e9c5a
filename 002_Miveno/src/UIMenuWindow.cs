/*
 * A UIWindow tab page with an ID, title and icon; its tab label shows the title underlined with
 * TextMeshPro rich text while active, and plain while inactive, where a null title becomes empty.
 */
using _Miveno.Scripts.UI;
using TMPro;
using UnityEngine;

public class UIMenuWindow : UIWindow
{
    public int WindowID;
    public string WindowTitle;
    public Sprite WindowIcon;

    [SerializeField] private TextMeshProUGUI WindowTabText;

    protected override void OnActivate(UIPanel previousPanel = null, object parameter = null)
    {
        base.OnActivate(previousPanel, parameter);
        WindowTabText.text = "<u>" + WindowTitle + "</u>";
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        WindowTabText.text = WindowTitle ?? "";
    }
}
