/*
 * Downloads an image for a whiteboard when its media changes to Image, and shows it as a sprite on
 * the Image component under the board's imageController. The board's event is hooked in Awake. The
 * panel's content-dependent controls are refreshed only after a successful download, and a failed
 * one is just logged.
 */
using System.Collections;
using _Miveno.Scripts.Whiteboard;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WhiteboardImageRenderer : MonoBehaviour
{
    private WhiteboardObject whiteboardObject;

    private void Awake()
    {
        whiteboardObject = GetComponent<WhiteboardObject>();
        whiteboardObject.OnMediaContentChanged += HandleOnMediaContentChanged;
    }

    private void HandleOnMediaContentChanged(ContentType contentType, string contentUrl)
    {
        if (contentType.Equals(ContentType.Image))
        {
            StartCoroutine(LoadImage(contentUrl));
        }
    }

    private IEnumerator LoadImage(string contentUrl)
    {
        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(contentUrl))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D myTexture = DownloadHandlerTexture.GetContent(www);
                // The sprite covers the whole texture, and the Vector2.zero pivot puts its pivot
                // at the bottom-left corner.
                whiteboardObject.imageController.GetComponent<Image>().sprite =
                    Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), Vector2.zero);

                if (UIPanelManager.Instance.openPanels.Contains(WhiteboardUIPanel.Instance))
                {
                    WhiteboardUIPanel.Instance.ToggleContentTypeDependentControls();
                }
            }
            else
            {
                Debug.LogError("Failed to load image. Error: " + www.error);
            }
        }
    }
}
