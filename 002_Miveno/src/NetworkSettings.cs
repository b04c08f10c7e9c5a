using UnityEngine;

/// <summary>
/// Network settings asset holding the server url.
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "NetworkSettings ", menuName = "Miveno/Settings/NetworkSettings ", order = 3)]
public class NetworkSettings : ScriptableObject
{
    public string url;
}
