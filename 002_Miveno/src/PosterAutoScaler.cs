/*
 * At Start, scales the object to the assigned texture's aspect ratio and applies the texture to
 * its material. Height stays at scaleFactor and width becomes ratio times it, so 1920×1080 with
 * factor 2 gives about 3.56 by 2.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class PosterAutoScaler : MonoBehaviour
{
    [SerializeField] private float scaleFactor = 2f;

    public Texture2D posterTexture;

    private void Start()
    {
        if (posterTexture == null)
        {
            Debug.LogError("No poster texture assigned!");
            return;
        }

        var width = posterTexture.width;
        var height = posterTexture.height;

        var aspectRatio = width / (float)height;

        transform.localScale = new Vector3(aspectRatio * scaleFactor, scaleFactor, 1f);

        var rend = GetComponent<Renderer>();
        if (rend != null) rend.material.mainTexture = posterTexture;
    }
}
