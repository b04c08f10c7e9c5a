using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu of the editable rounded wall: its buttons switch the wall's stand side, stand, screen and
/// cushions (EditableRoundedWall), and it shows their states.
/// </summary>
public class EO_RoundedWallUIManager : UIWindow
{
    public static EO_RoundedWallUIManager Instance;

    /// <summary>The wall the menu edits, set when its editing menu is opened.</summary>
    [HideInInspector] public EditableRoundedWall roundedWall;

    [SerializeField] private Button standButton;
    [SerializeField] private Button sideButton;
    [SerializeField] private Button screenButton;
    [SerializeField] private Button cushionsButton;
    [SerializeField] private Button closeButton;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        standButton.onClick.AddListener(() => roundedWall.ToggleStand());
        sideButton.onClick.AddListener(() => roundedWall.ToggleLeftRightStand());
        screenButton.onClick.AddListener(() => roundedWall.ToggleScreen());
        cushionsButton.onClick.AddListener(() => roundedWall.ToggleCushions());
        closeButton.onClick.AddListener(ToggleMenu);
    }

    public void ToggleMenu()
    {
        if (Active)
            Deactivate();
        else
            Activate();
    }

    /// <summary>
    /// Shows the wall's current states on the menu's buttons (sent by the wall to every client).
    /// The side and the cushions change only while a stand is shown.
    /// </summary>
    public void UpdateButtonStates(bool standActive, bool screenActive, bool currentlyLeftSideStand, bool cushionsActive)
    {
        SetLabel(standButton, standActive ? "Theke entfernen" : "Theke aufstellen");
        SetLabel(sideButton, currentlyLeftSideStand ? "Theke nach rechts" : "Theke nach links");
        SetLabel(screenButton, screenActive ? "Bildschirm entfernen" : "Bildschirm anbringen");
        SetLabel(cushionsButton, cushionsActive ? "Sitzkissen entfernen" : "Sitzkissen auslegen");
        sideButton.interactable = standActive;
        cushionsButton.interactable = standActive;
    }

    private static void SetLabel(Button button, string label)
    {
        button.GetComponentInChildren<TMP_Text>().text = label;
    }
}
