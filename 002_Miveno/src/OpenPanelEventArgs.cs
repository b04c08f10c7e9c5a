/// <summary>
/// Payload of EGlobalEvent.OpenUIPanel: the panel, a parameter handed to it, and whether the
/// other open panels close.
/// </summary>
public class OpenPanelEventArgs
{
    public PanelID PanelID { get; }
    public object Parameter { get; }
    public bool CloseOtherPanels { get; }

    public OpenPanelEventArgs(PanelID panelID, object parameter = null, bool closeOpenedPanels = true)
    {
        PanelID = panelID;
        Parameter = parameter;
        CloseOtherPanels = closeOpenedPanels;
    }
}
