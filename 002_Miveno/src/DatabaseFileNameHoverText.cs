using UnityEngine;

/// <summary>
/// In-world label with a linked file's name, shown over its billboard while the object is hovered.
/// </summary>
public class DatabaseFileNameHoverText : MonoBehaviour
{
    private string fileName;
    private GameObject billboard;

    public void SetupHoverText(string fileName, GameObject billboard)
    {
        this.fileName = fileName;
        this.billboard = billboard;
    }
}
