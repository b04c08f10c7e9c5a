/*
 * Toggles play and pause for the audio or video loaded in the whiteboard panel, and swaps the
 * button sprite to match. Global panel events drive it: when the whiteboard panel opens, the
 * whiteboard object passed with the event supplies the player, chosen by its loaded content type.
 * That choice is made again each time the whiteboard reports new media, until the panel closes. A
 * click flips the button's own flag and sprite, then toggles whichever player is set, checking
 * audio first.
 */
using _Miveno.Scripts.Whiteboard;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class PlayPauseButton : MonoBehaviour
{
    public Sprite playImage;
    public Sprite pauseImage;
    /// <summary>
    /// Starts true, so the pause sprite shows first; each click flips it without reading the
    /// player's state.
    /// </summary>
    private bool isPlaying = true;
    private MonoBehaviour mediaSource;
    private WhiteboardObject whiteboardObject;
    private AudioSource audioSource;
    private VideoPlayer videoPlayer;
    private Image buttonImage;

    private void Awake()
    {
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, OnOpenUIPanel);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIPanel, OnCloseUIPanel);
    }

    private void OnOpenUIPanel(object obj)
    {
        var args = (OpenPanelEventArgs)obj;
        // Events for other panels are ignored; the cast assumes a whiteboard panel event carries a
        // WhiteboardObject as its parameter.
        if (args.PanelID == PanelID.WhiteboardPanel)
        {
            whiteboardObject = (WhiteboardObject)args.Parameter;
            SetupAudioVideoSource(whiteboardObject.loadedContentType);
            whiteboardObject.OnMediaContentChanged += HandleOnMediaContentChanged;
        }
    }

    private void OnCloseUIPanel(object obj)
    {
        var args = (ClosePanelEventArgs)obj;
        if (args.PanelID == PanelID.WhiteboardPanel)
        {
            // Detaches from the whiteboard object subscribed to on open; the panel may have cleared
            // its own reference already.
            if (whiteboardObject != null)
                whiteboardObject.OnMediaContentChanged -= HandleOnMediaContentChanged;
            whiteboardObject = null;
        }
    }

    private void Start()
    {
        buttonImage = GetComponent<Image>();
        buttonImage.sprite = isPlaying ? pauseImage : playImage;
        GetComponent<Button>().onClick.AddListener(TogglePlayPause);
    }

    private void HandleOnMediaContentChanged(ContentType contentType, string contentUrl)
    {
        SetupAudioVideoSource(contentType);
    }

    private void SetupAudioVideoSource(ContentType contentType)
    {
        // Only Audio and Video change the target; any other content type leaves the previous audio
        // source or video player in place.
        if (contentType == ContentType.Audio)
        {
            audioSource = whiteboardObject.audioSource;
            videoPlayer = null;
        }
        else if (contentType == ContentType.Video)
        {
            videoPlayer = whiteboardObject.videoController.GetComponent<VideoPlayer>();
            audioSource = null;
        }
    }

    void TogglePlayPause()
    {
        isPlaying = !isPlaying;
        buttonImage.sprite = isPlaying ? pauseImage : playImage;
        // Each branch above clears the other field, so at most one player is set after setup.
        if (audioSource != null)
        {
            ToggleAudioPlayPause();
        }
        else if (videoPlayer != null)
        {
            ToggleVideoPlayPause();
        }
    }

    void ToggleVideoPlayPause()
    {
        // Chooses from the player's real state rather than isPlaying.
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Pause();
        }
        else
        {
            videoPlayer.Play();
        }
    }

    void ToggleAudioPlayPause()
    {
        if (audioSource.isPlaying)
        {
            audioSource.Pause();
        }
        else
        {
            audioSource.Play();
        }
    }
}
