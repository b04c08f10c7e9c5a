using TMPro;
using UnityEngine;

/// <summary>
/// In-world label with a linked file's name, on the object's own child just above its billboard;
/// the object shows it while hovered, and while shown it faces the camera.
/// </summary>
public class DatabaseFileNameHoverText : MonoBehaviour
{
    private TextMeshPro label;

    public void SetupHoverText(string fileName, GameObject billboard)
    {
        label = gameObject.AddComponent<TextMeshPro>();
        label.text = fileName;
        transform.position = billboard.transform.position + Vector3.up * 0.25f;
    }

    private void LateUpdate()
    {
        if (Camera.main != null)
        {
            transform.rotation = Camera.main.transform.rotation;
        }
    }
}
