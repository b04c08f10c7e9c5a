/// <summary>
/// Payload of EGlobalEvent.CloseUIPanel: the panel, and whether every other open panel closes too.
/// </summary>
public class ClosePanelEventArgs
{
    public PanelID PanelID { get; }
    public bool CloseOtherPanels { get; }

    public ClosePanelEventArgs(PanelID panelID, bool closeOtherPanels = true)
    {
        PanelID = panelID;
        CloseOtherPanels = closeOtherPanels;
    }
}
