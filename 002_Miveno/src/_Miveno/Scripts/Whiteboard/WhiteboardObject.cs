/*
 * Drives one whiteboard's media content. A coroutine fetches the media record for mediaId from the
 * configured server, builds the full content URL and picks a content type from the URL's
 * extension. It then turns on only the matching controller object and raises
 * OnMediaContentChanged. The board also listens to raycaster hits: it shows the shared mouse
 * tooltip while pointed at and, on a click, asks for the whiteboard panel, passing itself as the
 * panel parameter. Its own handler for that event refreshes the open panel's playback controls
 * when generic file content arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using _Miveno.Scripts.AssetLibrary;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace _Miveno.Scripts.Whiteboard
{
    // Attach this script to the whiteboard object
    public class WhiteboardObject : MonoBehaviour
    {
        [Header("Whiteboard Object Settings")] 
        [SerializeField] public int mediaId;
        /// <summary>
        /// Instance ID of this GameObject, used to tell whether a raycast hit landed on this exact
        /// object rather than on a child or on another board.
        /// </summary>
        private int myInstanceID;

        private Canvas worldScreenCanvas;

        private Vector3 localPosition;

        private Vector2 sizeDelta;

        private Vector2 anchoredPosition;

        [Header("Whiteboard Object References")]
        public RectTransform browserWindow;
        public RectTransform worldScreenTransform;

        public GameObject browserShareBtn, browserStopShareBtn;
        
        [SerializeField] private GameObject mouseTooltip;
        [SerializeField] private Transform tooltipTransform;

        [SerializeField] public ContentType loadedContentType = ContentType.None;
        [SerializeField] public AudioSource audioSource;

        [SerializeField] public GameObject imageController;
        [SerializeField] public GameObject videoController;
        [SerializeField] public GameObject audioController;
        [SerializeField] public GameObject fileController;
        [SerializeField] public GameObject pdfController;

        /// <summary>
        /// Raised by LoadMediaURL after loadedContentType has been updated, so subscribers such as
        /// the open panel read the new type; the board subscribes its own handler in Awake.
        /// </summary>
        public Action<ContentType, string> OnMediaContentChanged;
        public string contentUrl;
        
        private void Awake()
        {
            myInstanceID = gameObject.GetInstanceID();
            OnMediaContentChanged += HandleOnMediaContentChanged;
        }

        private void HandleOnMediaContentChanged(ContentType contentType, string contentUrl)
        {
            if (contentType == ContentType.File)
            {   
                LoadFileContent(contentUrl);
            }
        }

        private void LoadFileContent(string contentUrl)
        {           
            // Controls are refreshed only while the panel is open; otherwise the panel's
            // OnActivate sets them up when it opens for this board.
            if(UIPanelManager.Instance.openPanels.Contains(WhiteboardUIPanel.Instance)) 
            {
                WhiteboardUIPanel.Instance.ToggleContentTypeDependentControls();
            }
        }

        private string ExtractFileNameFromUrl(string url)
        {
            Debug.Log("Extracting File Name from URL: " + url);
            return Path.GetFileName(url);
        }

        /// <summary>
        /// Must be run with StartCoroutine because it yields on the web request. On a failed
        /// request it logs and stops, leaving contentUrl, loadedContentType and the controllers as
        /// they were.
        /// </summary>
        public IEnumerator LoadMediaURL()
        {
            string url = $"{Config.Instance.NetworkSettings.url}/api/media/{mediaId}";

            // Disposed when the coroutine ends, on success or failure.
            using UnityWebRequest webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                // Handle error message from UnityWebRequest
                HandleRequestError(webRequest);
                yield break;
            }

            // Parse the JSON response
            MediaObject media = JsonConvert.DeserializeObject<MediaObject>(webRequest.downloadHandler.text);
            
            // Assign the content URL from the parsed JSON response
            contentUrl = Config.Instance.NetworkSettings.url + "/" + media.contentUrl;
            // Example: a configured base X and a media path of uploads/talk.MP3 give
            // X/uploads/talk.MP3, whose extension is mp3, so the audio branch runs.
            string fileExtension = GetFileExtension(contentUrl);

            // Deactivate all content controllers first
            videoController.SetActive(false);
            fileController.SetActive(false);
            audioController.SetActive(false);
            imageController.SetActive(false);
            pdfController.SetActive(false);

            // Logic to support various file extensions:
            SetLoadedContentType(fileExtension);
            // These cases must stay identical to SetLoadedContentType's, or the active controller
            // and loadedContentType would disagree.
            switch (fileExtension)
            {
                case "mp4":
                    // The event fires before the matching controller is activated, so handlers run
                    // while it is still inactive.
                    OnMediaContentChanged?.Invoke(ContentType.Video, contentUrl);
                    videoController.SetActive(true);
                    break;
                case "wav":
                case "mp3":
                    OnMediaContentChanged?.Invoke(ContentType.Audio, contentUrl);
                    audioController.SetActive(true);
                    break;
                case "png":
                case "jpeg":
                case "jpg":
                    OnMediaContentChanged?.Invoke(ContentType.Image, contentUrl);
                    imageController.SetActive(true);
                    break;
                case "pdf":
                    OnMediaContentChanged?.Invoke(ContentType.Document, contentUrl);
                    pdfController.SetActive(true);
                    break;
                default:
                    // Any other extension, including one with a query string such as mp4?x=1, is
                    // treated as a generic file, which also triggers this board's panel-refresh
                    // handler.
                    OnMediaContentChanged?.Invoke(ContentType.File, contentUrl);
                    fileController.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Runs before the event is raised, so loadedContentType is already current when
        /// OnMediaContentChanged handlers read it.
        /// </summary>
        private void SetLoadedContentType(string fileExtension)
        {
            switch (fileExtension)
            {
                case "mp4":
                    loadedContentType = ContentType.Video;
                    break;
                case "wav":
                case "mp3":
                    loadedContentType = ContentType.Audio;
                    break;
                case "png":
                case "jpeg":
                case "jpg":
                    loadedContentType = ContentType.Image;
                    break;
                case "pdf":
                    loadedContentType = ContentType.Document;
                    break;
                default:
                    loadedContentType = ContentType.File;
                    break;
            }
        }

        #region MouseInteractivity
        private bool IsMyID(GameObject hitObject) => myInstanceID == hitObject.GetInstanceID();

        private void OnEnable()
        {
            // Subscribed only while the board is enabled, so a disabled board neither shows the
            // tooltip nor opens the panel.
            AssetLibraryRaycaster.OnObjectHit += HandleOnObjectHit;
        }

        private void OnDisable()
        {
            AssetLibraryRaycaster.OnObjectHit -= HandleOnObjectHit;
        }

        /// <summary>
        /// Every whiteboard receives every hit; a hit on another board is left to that board, which
        /// shows the shared tooltip.
        /// </summary>
        private void HandleOnObjectHit(GameObject hitObject)
        {
            // A hit on anything that is not a whiteboard clears the asset library tooltips and
            // hides the mouse tooltip; every enabled board runs this branch, so the hide is
            // repeated once per board.
            if (!hitObject.GetComponent<WhiteboardObject>())
            {
                AssetLibraryUIManager.Instance.ResetTooltips();
                DisplayMouseTooltip(false , hitObject);
            }
            else if (IsMyID(hitObject))
            {
                DisplayMouseTooltip(true ,hitObject);
                HandleObjectClick(hitObject);
            }
        }

        public void HandleObjectClick(GameObject hitObject)
        {
            // The method is public, so the ownership check is repeated here for callers that do
            // not come through HandleOnObjectHit.
            if (!IsMyID(hitObject)) return;
            
            // Checked only on a frame where a hit is reported. Either the press or the release
            // frame of the left button dispatches the open request, and the tooltip is hidden as
            // the panel opens.
            if (Input.GetMouseButtonDown(0)||Input.GetMouseButtonUp(0))
            {
                // Passing this board as the parameter is what WhiteboardUIPanel.OnActivate matches
                // on to bind itself to the board.
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.WhiteboardPanel, this, true));
                DisplayMouseTooltip(false , hitObject);
            }
        }

        private void DisplayMouseTooltip(bool state, GameObject hitObject)
        {
            if (state && IsMyID(hitObject))
            {
                MouseTooltipManager.Instance?.Show(tooltipTransform);
            }
            else
            {
                MouseTooltipManager.Instance?.Hide();
            }
        }
        #endregion

        #region URLRecognizer

        void HandleRequestError(UnityWebRequest request)
        {
            Debug.LogError($"Request Error: {request.error}\nResponse Code: {request.responseCode}\nRequestURL: {request.url}");
        }

        string GetFileExtension(string url)
        {
            // Split and take last url part
            string[] urlParts = url.Split('.');
            // Example: a URL ending in report.PDF gives pdf; a URL with no dot returns the whole
            // string lowercased, which falls to the File case.
            return urlParts[urlParts.Length - 1].ToLower();
        }

        #endregion

    }
}
