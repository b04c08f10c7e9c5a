using TMPro;
using UnityEngine;

/// <summary>
/// Serializable so Unity's serializer can read and write this wrapper's field.
/// </summary>
[System.Serializable]
public class Token
{
    public string token;
}

[System.Serializable]
public class UserSettings
{
    public string userSettings;
}
