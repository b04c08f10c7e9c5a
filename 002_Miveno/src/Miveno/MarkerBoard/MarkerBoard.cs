/*
 * At Start, copies the assigned texture onto the image surface's material, but only when both
 * references are set.
 */
using UnityEngine;

namespace Miveno.MarkerBoard
{
    /// <summary>
    /// Shows the topic image on the board face.
    /// </summary>
    public class MarkerBoard : MonoBehaviour
    {
        [Tooltip("Topic image shown on the board face. Import the source .jpg as a Default texture (not Sprite).")]
        [SerializeField] private Texture2D boardImage;

        [Tooltip("Child MeshRenderer quad that displays boardImage, sized/oriented to the board face in the editor.")]
        [SerializeField] private MeshRenderer imageSurface;

        private void Start()
        {
            if (imageSurface != null && boardImage != null)
                imageSurface.material.mainTexture = boardImage;
        }
    }
}
