/// <summary>
/// Menu of the editable rounded wall: its buttons switch the wall's stand side, stand, screen and
/// cushions (EditableRoundedWall), and it shows their states.
/// </summary>
public class EO_RoundedWallUIManager : UIWindow
{
    public static EO_RoundedWallUIManager Instance;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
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
    /// </summary>
    public void UpdateButtonStates(bool standActive, bool screenActive, bool currentlyLeftSideStand, bool cushionsActive)
    {
    }
}
