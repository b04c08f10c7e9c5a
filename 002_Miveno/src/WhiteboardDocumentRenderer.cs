/*
 * Shows document URLs in an embedded web browser client on a whiteboard. Awake wires it up in
 * order: it points the browser's cache path at a random temp path, moves the TCP ports off those
 * of other whiteboards, builds a TCP communication layer with the final ports, and only then hooks
 * the board's media event. A document change waits until the browser client reports it is
 * connected before loading the URL. The temp path is deleted on disable and on destroy.
 */
using System.Collections;
using System.IO;
using _Miveno.Scripts.Whiteboard;
using UnityEngine;
using VoltstroStudios.UnityWebBrowser.Communication;
using VoltstroStudios.UnityWebBrowser.Core;

public class WhiteboardDocumentRenderer : MonoBehaviour
{
    [Header("TCP Settings")]
    [Tooltip("The in port to communicate on"), Range(1024, 65353)]
    public int inPort = 5555;

    [Tooltip("The out port to communicate on"), Range(1024, 65353)]
    public int outPort = 5556;

    [SerializeField] private BaseUwbClientManager clientManager;

    private WebBrowserClient webBrowserClient;
    private WhiteboardObject whiteboardObject;

    private string tempFilePath;

    private void Awake()
    {
        whiteboardObject = GetComponent<WhiteboardObject>();
        webBrowserClient = clientManager.browserClient;
        webBrowserClient.CachePath = CreateTempFileInfo();
        // The ports are read when Awake runs, so changes to inPort or outPort after that do not
        // reach the layer; CheckPort moves them off the other boards' ports first.
        CheckPort();
        webBrowserClient.communicationLayer = InitializeCommunicationLayer();

        whiteboardObject.OnMediaContentChanged += HandleOnMediaContentChanged;
    }
    
    private FileInfo CreateTempFileInfo()
    {
        // GetRandomFileName only makes a name, so no file exists at this path until something
        // writes one there. DeleteTempFile checks for the file first, which also lets OnDisable
        // and OnDestroy both call it.
        string tempFileName = Path.GetRandomFileName();
        tempFilePath = Path.Combine(Path.GetTempPath(), tempFileName);
        return new FileInfo(tempFilePath);
    }

    private void OnDisable()
    {
        DeleteTempFile();
    }

    private void OnDestroy()
    {
        DeleteTempFile();
    }

    private void DeleteTempFile()
    {
        if (File.Exists(tempFilePath))
        {
            File.Delete(tempFilePath);
            Debug.Log("Temporary file deleted.");
        }
    }

    private void HandleOnMediaContentChanged(ContentType contentType, string contentUrl)
    {
        if (contentType.Equals(ContentType.Document))
        {
            LoadWebBrowserContent(contentUrl);
        }
    }

    private TCPCommunicationLayer InitializeCommunicationLayer()
    {
        var communicationLayer = ScriptableObject.CreateInstance<TCPCommunicationLayer>();
        communicationLayer.inPort = inPort;
        communicationLayer.outPort = outPort;

        return communicationLayer;
    }

    private void CheckPort()
    {
        // Other boards are compared by their current port values, so a board whose Awake runs
        // later sees the ports an earlier board has already moved to.
        GameObject[] whiteboards = GameObject.FindGameObjectsWithTag("Whiteboard");
        foreach (GameObject whiteboard in whiteboards)
        {
            if (gameObject != whiteboard)
            {
                WhiteboardDocumentRenderer renderer = whiteboard.GetComponent<WhiteboardDocumentRenderer>();
                if (renderer.inPort == inPort)
                {
                    // Steps by 2 so in and out ports stay apart, for example 5555/5556 become
                    // 5557/5558. The check starts again after each move, so a port moved onto a
                    // board already checked moves on. Boards tagged "Whiteboard" without this
                    // component give null and throw.
                    inPort += 2;
                    CheckPort();
                    return;
                }

                if (renderer.outPort == outPort)
                {
                    outPort += 2;
                    CheckPort();
                    return;
                }
            }
        }
    }
    
    private void LoadWebBrowserContent(string contentUrl)
    {
        whiteboardObject.loadedContentType = ContentType.Document;

        if (UIPanelManager.Instance.openPanels.Contains(WhiteboardUIPanel.Instance))
        {
            WhiteboardUIPanel.Instance.ToggleContentTypeDependentControls();
        }
        
        StartCoroutine(LoadUrlWhenReady(contentUrl));
    }

    private IEnumerator LoadUrlWhenReady(string contentUrl)
    {
        // Each call's URL is held by its own coroutine, so every load requested before the client
        // connects still runs once it does.
        yield return new WaitUntil(() => webBrowserClient.IsConnected);
        webBrowserClient.LoadUrl(contentUrl);
    }
}
