/*
 * Loads audio files that a whiteboard's media changes point to, and puts each downloaded clip on
 * the board's shared AudioSource. The global spawn and destroy events stay subscribed from Awake
 * to OnDestroy. The board's OnMediaContentChanged is hooked only when the local player object
 * spawns, and is unhooked, with the audio stopped, when that object is destroyed. Only Audio
 * content is acted on, and the clip is assigned here but not started.
 */
using System.Collections;
using System.IO;
using _Miveno.Scripts.Whiteboard;
using UnityEngine;
using UnityEngine.Networking;

public class WhiteboardAudioRenderer : MonoBehaviour
{
    private WhiteboardObject whiteboardObject;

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
        whiteboardObject.OnMediaContentChanged += HandleOnMediaContentChanged;
    }

    private void OnLocalPlayerObjectDestroyed(object obj)
    {
        if (whiteboardObject.audioSource != null)
        {
            whiteboardObject.audioSource.Stop();
        }
        whiteboardObject.OnMediaContentChanged -= HandleOnMediaContentChanged;
    }

    private void HandleOnMediaContentChanged(ContentType contentType, string contentUrl)
    {
        if (contentType.Equals(ContentType.Audio))
        {
            LoadAudioContent(contentUrl);
        }
    }

    private void LoadAudioContent(string contentUrl)
    {
        // The content type and the panel's controls change straight away, before the download
        // below has finished and even if it fails.
        whiteboardObject.loadedContentType = ContentType.Audio;
        StartCoroutine(SetupAudioPlayer(contentUrl));

        if (UIPanelManager.Instance.openPanels.Contains(WhiteboardUIPanel.Instance))
        {
            WhiteboardUIPanel.Instance.ToggleContentTypeDependentControls();
        }
    }

    private IEnumerator SetupAudioPlayer(string contentUrl)
    {
        // The using block disposes the request once the coroutine moves past it, on success and on
        // failure alike.
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(contentUrl, GetAudioType(contentUrl)))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to download audio: " + www.error);
            }
            else
            {
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(www);
                if (audioClip != null)
                {
                    whiteboardObject.audioSource.clip = audioClip;
                }
                else
                {
                    Debug.LogError("Failed to convert audio from download handler.");
                }
            }
        }
    }

    private AudioType GetAudioType(string url)
    {
        // The extension is lowercased, so "Track.MP3" maps to MPEG. Any other extension yields
        // UNKNOWN with a warning, and the request is still sent.
        string extension = Path.GetExtension(url).ToLower();
        switch (extension)
        {
            case ".mp3":
                return AudioType.MPEG;
            case ".wav":
                return AudioType.WAV;
            default:
                Debug.LogWarning("Unsupported audio file type: " + extension);
                return AudioType.UNKNOWN;
        }
    }
}
