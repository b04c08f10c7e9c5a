/// <summary>
/// The browser toolbar's entry point for other systems: AssetLibraryObject opens a linked file in
/// the browser and then calls OnTransferButtonClicked.
/// </summary>
public partial class BrowserButtonsController
{
    public static BrowserButtonsController Instance;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Brings the browser, with the file just loaded, to the user.
    /// </summary>
    public void OnTransferButtonClicked()
    {
    }
}
