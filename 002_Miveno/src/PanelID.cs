/// <summary>
/// Panels the UIPanelManager opens and closes; None means no panel (with close: all of them).
/// </summary>
public enum PanelID
{
    None,
    LoginPanel,
    MainMenu,
    OptionsMenu,
    AboutApp,
    AvatarPreview,
    AvatarSelection,
    AvatarCreation,
    WhiteboardPanel,
    VersionUpdateRequired
}
