using Mirror;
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

/// <summary>
/// Holds the signed-in user's profile, loaded at start, and the rights that follow from the
/// role: admins and professors may do everything, users all but speaking to everyone.
/// </summary>
public class MainManager : MonoBehaviour
{
    public static MainManager Instance;

    public UserProfileSettings UserProfileSettings;

    public bool isFirstTimeUser;

    private void Awake()
    {
        Instance = this;
        UserProfileSettings = new UserProfileSettings();
        // Read before anything saves the profile for the first time.
        isFirstTimeUser = UserProfileSettings.IsFirstTimeUser();
        UserProfileSettings.Load();
    }

    /// <summary>
    /// Enters the room: this app hosts it (server and own client), and its player spawns.
    /// </summary>
    public void JoinGame()
    {
        NetworkManager.singleton.StartHost();
    }

    /// <summary>
    /// Leaves the room: the host stops and the player is destroyed. Outside a room nothing happens.
    /// </summary>
    public void DisconnectGame()
    {
        NetworkManager.singleton.StopHost();
    }

    public bool HasPrefabRights()
    {
        return IsSignedIn();
    }

    public bool HasVoiceChatRights()
    {
        return IsSignedIn();
    }

    public bool HasAnnouncementRights()
    {
        return IsTeacher();
    }

    public bool HasEmoteRights()
    {
        return IsSignedIn();
    }

    private bool IsTeacher()
    {
        return UserProfileSettings.role == "ROLE_ADMIN" || UserProfileSettings.role == "ROLE_PROFESSOR";
    }

    private bool IsSignedIn()
    {
        return IsTeacher() || UserProfileSettings.role == "ROLE_USER";
    }
}
