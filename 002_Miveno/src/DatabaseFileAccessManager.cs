using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Vuplex.WebView;

/// <summary>
/// Loads the backend's media files into the file list when the local player spawns and each time the
/// list opens, finds them by id, and holds the shared web browser that linked files open in.
/// </summary>
public class DatabaseFileAccessManager : MonoBehaviour
{
    public static DatabaseFileAccessManager Instance;

    [SerializeField] private CanvasWebViewPrefab webBrowser;

    private void Awake()
    {
        Instance = this;
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, player => ReloadMediaList());
    }

    /// <summary>Loads the list anew, so it shows what the backend holds now (also a peer's upload).</summary>
    public void ReloadMediaList()
    {
        StartCoroutine(LoadMediaList());
    }

    /// <summary>GET /api/media: the hydra list of the media objects, a row each in the file list.</summary>
    private IEnumerator LoadMediaList()
    {
        string url = Config.Instance.NetworkSettings.url;
        using (UnityWebRequest request = UnityWebRequest.Get(url + "/api/media"))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Media list could not be loaded: " + request.error);
                yield break;
            }
            MediaResponse response = JsonConvert.DeserializeObject<MediaResponse>(request.downloadHandler.text);
            DatabaseFileListUI.Instance.ShowFiles(url, response.media);
        }
    }

    /// <summary>The file with that media id, or null.</summary>
    public DatabaseFile GetDatabaseFileById(int mediaId)
    {
        return DatabaseFileListUI.Instance.GetDatabaseFile(mediaId);
    }

    /// <summary>The shared browser linked files open in.</summary>
    public CanvasWebViewPrefab GetWebbrowser()
    {
        return webBrowser;
    }
}
