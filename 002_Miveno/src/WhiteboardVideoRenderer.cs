/*
 * Plays a whiteboard's video URLs into a 1920x1080 RenderTexture shown through the video
 * controller's RawImage, and sends the video's sound to the board's AudioSource. The board's media
 * event is hooked and the texture made when the local player object spawns. On destroy the texture
 * is released, playback is stopped and the handler is removed. The panel's controls are refreshed
 * right after playback is set up.
 */
using _Miveno.Scripts.Whiteboard;
using Adrenak.UniVoice;
using Mirror;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WhiteboardVideoRenderer : MonoBehaviour
{
    private WhiteboardObject whiteboardObject;

    private RenderTexture renderTexture;
    private UnityEngine.Video.VideoPlayer videoPlayer;

    private void Awake()
    {
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);
    }

    private void OnDestroy()
    {
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);
    }

    private void OnLocalPlayerObjectSpawned(object obj)
    {
        whiteboardObject = GetComponent<WhiteboardObject>();
        videoPlayer = whiteboardObject.videoController.GetComponent<UnityEngine.Video.VideoPlayer>();

        whiteboardObject.OnMediaContentChanged += HandleOnMediaContentChanged;

        // 24 is the depth buffer's bit count; a new texture is made on each spawn event.
        renderTexture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);
    }

    private void OnLocalPlayerObjectDestroyed(object obj)
    {
        renderTexture.Release();
        
        if (videoPlayer != null)
        {
            videoPlayer.Stop();
        }
        whiteboardObject.OnMediaContentChanged -= HandleOnMediaContentChanged;
    }

    private void HandleOnMediaContentChanged(ContentType contentType, string contentUrl)
    {
        if (contentType.Equals(ContentType.Video))
        {
            LoadVideoContent(contentUrl);
            
            if (UIPanelManager.Instance.openPanels.Contains(WhiteboardUIPanel.Instance))
            {
                WhiteboardUIPanel.Instance.ToggleContentTypeDependentControls();
            }
        }
    }

    private void LoadVideoContent(string contentUrl)
    {
        SetupVideoPlayer(contentUrl);
    }

    private void SetupVideoPlayer(string contentUrl)
    {
        // This is the same AudioSource the audio renderer fills, so any loaded clip is cleared and
        // stopped before the video takes over its output.
        whiteboardObject.audioSource.clip = null;
        whiteboardObject.audioSource.Stop();

        var videoPlayer = whiteboardObject.videoController.GetComponent<UnityEngine.Video.VideoPlayer>();

        videoPlayer.targetTexture = renderTexture;
        whiteboardObject.videoController.GetComponent<RawImage>().texture = renderTexture;

        // Track 0 of the video is routed to the AudioSource, looping is turned on, and Play is
        // called directly rather than relying on playOnAwake.
        videoPlayer.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.AudioSource;
        videoPlayer.SetTargetAudioSource(0, whiteboardObject.audioSource);
        videoPlayer.url = contentUrl;
        videoPlayer.isLooping = true;
        videoPlayer.playOnAwake = true;
        videoPlayer.Play();
    }
}
