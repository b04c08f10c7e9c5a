/*
 * Holds the user's profile and preferences and persists them as JSON under one PlayerPrefs key.
 * Load copies each field from the stored JSON onto this instance and leaves the current values
 * when no key exists, and IsFirstTimeUser reports that same missing key. Save serializes the
 * object, hands it to a UserSettingsController for the backend when the game is not in the lobby,
 * then writes it to PlayerPrefs.
 */
using System;
using _Miveno.Scripts.UI;
using UnityEngine;

[System.Serializable]
public class UserProfileSettings
{
    /// <summary>
    /// Shared by Load, Save and IsFirstTimeUser; changing it leaves previously saved settings
    /// unread.
    /// </summary>
    private const string PlayerPrefsKey = "UserSettings";

    public string avatarUrl;
    public string username;
    public string email;
    public string role;
    public string isActive;
    public string userId;
    
    //- Settings
    
    [Range(0, 1)]
    public float mouseSensivityX = 0.5f;
    /// <summary>
    /// Range only limits values in the inspector; Load copies stored values without clamping.
    /// </summary>
    [Range(0, 1)]
    public float mouseSensivityY = 0.5f;
    public bool muteMicrophone = true;
    public bool pushToTalkEnabled = true;
    [Range(0, 1)]
    public float sfxVolume = 0.5f;
    [Range(0, 1)]
    public float chatVolume = 0.5f;
    [Range(0, 1)]
    public float musicVolume = 0.5f;
    public int inputDeviceIndex = 0;
    public string inputDeviceName = "";
    public string outputDeviceId = "";
    public string outputDeviceName = "";

    public void Load()
    {
        Debug.Log($"[RoleDebug] UserProfileSettings.Load(): PlayerPrefs has key '{PlayerPrefsKey}' = {PlayerPrefs.HasKey(PlayerPrefsKey)}");
        if (PlayerPrefs.HasKey(PlayerPrefsKey))
        {
            var rawJson = PlayerPrefs.GetString(PlayerPrefsKey);
            Debug.Log($"[RoleDebug] UserProfileSettings.Load(): Raw PlayerPrefs JSON = {rawJson}");
            // FromJson builds a fresh object, so fields absent from the stored JSON come through
            // with their field-initializer defaults.
            var settings = JsonUtility.FromJson<UserProfileSettings>(rawJson);
            Debug.Log($"[RoleDebug] UserProfileSettings.Load(): Deserialized role='{settings.role}', username='{settings.username}', email='{settings.email}'");
            // Fields are copied one by one rather than replacing the instance, so a new field must
            // be added here too or it will not load.
            this.avatarUrl = settings.avatarUrl;
            this.username = settings.username;
            this.email = settings.email;
            this.role = settings.role;
            this.isActive = settings.isActive;
            this.userId = settings.userId;
            this.mouseSensivityX = settings.mouseSensivityX;
            this.mouseSensivityY = settings.mouseSensivityY;
            this.muteMicrophone = settings.muteMicrophone;
            this.pushToTalkEnabled = settings.pushToTalkEnabled;
            this.sfxVolume = settings.sfxVolume;
            this.chatVolume = settings.chatVolume;
            this.musicVolume = settings.musicVolume;
            this.inputDeviceIndex = settings.inputDeviceIndex;
            this.inputDeviceName = settings.inputDeviceName;
            this.outputDeviceId = settings.outputDeviceId;
            this.outputDeviceName = settings.outputDeviceName;
        }
    }

    /// <summary>
    /// Returns true if this is the first time the user is loading settings
    /// (i.e. no saved PlayerPrefs data exists yet).
    /// </summary>
    public bool IsFirstTimeUser()
    {
        return !PlayerPrefs.HasKey(PlayerPrefsKey);
    }

    public void Save()
    {
        // Serializes every public field, the profile data as well as the settings.
        var jsonString = JsonUtility.ToJson(this);
        Debug.Log($"[RoleDebug] UserProfileSettings.Save(): Saving to PlayerPrefs - role='{this.role}', username='{this.username}'");
        Debug.Log($"[RoleDebug] UserProfileSettings.Save(): Full JSON = {jsonString}");
        
        // Persist to backend if not in lobby
        if (GameStateManager.Instance.CurrentState != GameState.Lobby)
        {
            // Looked up in the scene on each save; when it is absent the backend save is skipped.
            var userSettingsController = UnityEngine.Object.FindObjectOfType<_Miveno.UserSettingsController>();
            if (userSettingsController != null)
            {
                userSettingsController.SaveSettingsToBackend(this);
            }
            else
            {
                Debug.LogWarning("UserSettingsController not found in scene. Settings not saved to backend.");
            }
        }
        
        // Runs after the backend step, so local storage is updated whether or not a controller was
        // found.
        PlayerPrefs.SetString(PlayerPrefsKey, jsonString);
        Debug.Log($"[RoleDebug] UserProfileSettings.Save(): DONE - saved to PlayerPrefs");
    }
}
