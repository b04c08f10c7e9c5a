using UnityEngine;
using Vuplex.WebView;

/// <summary>
/// Finds backend media files by id and opens them in the shared web browser.
/// </summary>
public class DatabaseFileAccessManager : MonoBehaviour
{
    public static DatabaseFileAccessManager Instance;

    [SerializeField] private CanvasWebViewPrefab webBrowser;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>The file with that media id, or null.</summary>
    public DatabaseFile GetDatabaseFileById(int mediaId)
    {
        return null;
    }

    /// <summary>The shared browser linked files open in.</summary>
    public CanvasWebViewPrefab GetWebbrowser()
    {
        return webBrowser;
    }
}
