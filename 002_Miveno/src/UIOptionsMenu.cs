/*
 * Options panel that connects sliders, toggles, dropdowns and tab buttons to the audio mixers,
 * screen resolution, camera speed and microphone or speaker choice, saving each change to
 * MainManager's UserProfileSettings. Start attaches every listener before GetPlayerOptions writes
 * the saved values, so loading runs the same update methods a player's change would. The device
 * dropdowns keep parallel lists that map a dropdown index back to a device name or id. These lists
 * are rebuilt in Start and on each Activate. Mute state goes through EventHub both ways: the
 * toggle dispatches MicStateChanged, and the handler sets the toggle from that same event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Miveno.Scripts.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VoiceChat = _Miveno.Scripts.VoiceChat;

public class UIOptionsMenu : UIPanel
{
    /// <summary>
    /// Serialized defaults that hold only until a slider fires; each update multiplies the slider
    /// value by 10 for the camera rig, so 0.5 becomes 5.
    /// </summary>
    [Header("Control Settings")]
    [SerializeField]
    private float mouseSensivityX = 0.5f;
    [SerializeField]
    private float mouseSensivityY = 0.5f;

    /// <summary>
    /// Tabs are found by WindowID, but ChangeOpenWindow also indexes this list with activeWindowID,
    /// so each window must sit at the list position equal to its WindowID.
    /// </summary>
    [Header("UI References")]
    [SerializeField]
    private List<UIMenuWindow> optionWindows = new List<UIMenuWindow>();

    [SerializeField]
    private Button backButton;

    [SerializeField]
    private Button settingsButton;

    [SerializeField]
    private Button controlButton;

    [SerializeField]
    private Button hotkeyButton;

    [SerializeField]
    private Button bearerButton;

    [SerializeField]
    private Image headerIcon;


    [Space(5)]

    [SerializeField]
    private Slider sfxVolumeSlider;

    [SerializeField]
    private Slider chatVolumeSlider;

    [SerializeField]
    private Toggle fullscreenToggle;

    [SerializeField]
    private Slider mouseSensitivitySliderX;

    [SerializeField]
    private Slider mouseSensitivitySliderY;

    [Space(5)]

    [SerializeField]
    private Toggle muteMicrophoneToggle;

    [SerializeField]
    private TMPro.TMP_Dropdown audioInputDropdown;

    [SerializeField]
    private TMPro.TMP_Dropdown audioOutputDropdown;

    [SerializeField]
    private TMPro.TMP_Dropdown resolutionDropdown;

    [SerializeField]
    private GameObject micUnavailableWarning;

    [SerializeField]
    private TMPro.TextMeshProUGUI headerGUI;

    [SerializeField]
    private AudioMixerGroup voiceMixer;
    
    [SerializeField]
    private AudioMixerGroup sfxMixer;
    
    /// <summary>
    /// Overwritten in SetupDropdown with the screen's real size and on each resolution pick;
    /// SetFullscreenMode reapplies it.
    /// </summary>
    [SerializeField]
    private Vector2 currentResolution;

    private float sfxVolume = 0.5f;
    private float chatVolume = 0.5f;
    /// <summary>
    /// Read once in Start for SetupToggles; RefreshAudioInputDropdown sets visibility from its own
    /// local count and leaves this field as it was.
    /// </summary>
    private bool micAvailable;
    private bool muteMicrophone;
    private int activeWindowID;
    private UserProfileSettings profileSettings;

    // Dropdown entry meaning "use the OS-routed default".
    private const string SystemDefaultLabel = "(System Default)";

    // Parallel to the dropdown's input entries (index 0 = system default = empty name).
    private List<string> _audioInputDeviceNames = new List<string>();

    // Parallel to the dropdown's output entries (index 0 = system default = empty). Maps a
    // selection index back to the device id / friendly name.
    private List<string> _audioOutputDeviceIds = new List<string>();
    private List<string> _audioOutputDeviceNames = new List<string>();


    private void Start()
    {
        // Checked once at start; the mute toggle is wired and follows MicStateChanged even without a
        // device, so a mic plugged in later works once the refresh shows the toggle.
        micAvailable = Microphone.devices.Length > 0;

        // Keeps the toggle in step whenever any sender dispatches MicStateChanged, including
        // UpdateMuteMicrophoneSetting below.
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, OnMicStateChanged);

        // Listeners come before GetPlayerOptions, so writing the saved values applies them to the
        // mixers and camera and saves them again.
        SetupSlider();
        SetupButton();
        SetupToggles();
        SetupDropdown(); 
        GetPlayerOptions();
        InitiateWindows();

        // Passing true also skins dropdowns on inactive objects.
        foreach (var dd in GetComponentsInChildren<TMPro.TMP_Dropdown>(true))
            UiSkin.SkinDropdown(dd);
    }

    private void OnMicStateChanged(object obj)
    {
        // The payload must be a bool. Setting isOn to the value it already holds raises no change
        // event, so the round trip from UpdateMuteMicrophoneSetting stops here; a new value runs
        // the listener and saves.
        muteMicrophoneToggle.isOn = (bool)obj;

    }

    /// <summary>
    /// With no profile the sliders and mixers keep their scene values, since UpdateChatVolume and
    /// UpdateSFXVolume save to the profile.
    /// </summary>
    private void GetPlayerOptions()
    {

        profileSettings = MainManager.Instance.UserProfileSettings;
        if (profileSettings != null)
        {
            sfxVolumeSlider.value = profileSettings.sfxVolume;
            chatVolumeSlider.value = profileSettings.chatVolume;
            // A changed value runs UpdateMuteMicrophoneSetting, which dispatches MicStateChanged
            // and saves the profile.
            muteMicrophoneToggle.isOn = profileSettings.muteMicrophone;
            mouseSensitivitySliderX.value = profileSettings.mouseSensivityX;
            mouseSensitivitySliderY.value = profileSettings.mouseSensivityY;
            // A slider fires onValueChanged only when its value changes, so these explicit calls
            // still push values equal to the scene's to the mixers.
            UpdateChatVolume();
            UpdateSFXVolume();
        }
    }

    private void UpdateSFXVolume()
    {
        sfxVolume = sfxVolumeSlider.value;

        // The slider value goes to the mixer's exposed parameter unconverted, so the slider's
        // range is the parameter's range.
        sfxMixer.audioMixer.SetFloat("sfxVolume", sfxVolume);

        MainManager.Instance.UserProfileSettings.sfxVolume = sfxVolume;
        // Every slider step saves the profile, so one drag saves many times.
        MainManager.Instance.UserProfileSettings.Save();
    }

    private void UpdateChatVolume()
    {
        chatVolume = chatVolumeSlider.value;

        // Same path as the SFX volume, on the voice mixer's chatVolume parameter.
        voiceMixer.audioMixer.SetFloat("chatVolume", chatVolume);

        MainManager.Instance.UserProfileSettings.chatVolume = chatVolume;
        MainManager.Instance.UserProfileSettings.Save();
    }

    private void UpdateMuteMicrophoneSetting()
    {
        muteMicrophone = muteMicrophoneToggle.isOn;

        // Every MicStateChanged listener gets the new mute state, OnMicStateChanged in this class
        // included.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, muteMicrophone);

        MainManager.Instance.UserProfileSettings.muteMicrophone = muteMicrophone;
        MainManager.Instance.UserProfileSettings.Save();

    }

    private void UpdateMouseSensivityX()
    {
        mouseSensivityX = mouseSensitivitySliderX.value;
        // Without a player instance the value is only stored in the profile.
        if (SimplePlayerMovement.Instance != null)
        {
            SimplePlayerMovement.Instance.CameraRig.turnSpeedModifier = mouseSensivityX * 10;
        }

        MainManager.Instance.UserProfileSettings.mouseSensivityX = mouseSensivityX;
        MainManager.Instance.UserProfileSettings.Save();
        
    }
    
    private void UpdateMouseSensivityY()
    {
        mouseSensivityY = mouseSensitivitySliderY.value;
        if (SimplePlayerMovement.Instance != null)
        {
            // The Y slider drives the rig's zoom speed, not vertical turning; 0.3 gives 3.
            SimplePlayerMovement.Instance.CameraRig.zoomSpeedModifier = mouseSensivityY * 10;
        }

        MainManager.Instance.UserProfileSettings.mouseSensivityY = mouseSensivityY;
        MainManager.Instance.UserProfileSettings.Save();
        
    }

    private void CloseOptionUIPanel()
    {
        // The options panel closes without closing others, then the main menu and avatar preview
        // open with CloseOtherPanels false, beside whatever else is shown.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIPanel, new ClosePanelEventArgs(PanelID.OptionsMenu, false));
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu, null, false));
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, null, false));
    }

    private void SetupSlider()
    {
        // These lambdas ignore the slider argument; each update method rereads its own slider.
        sfxVolumeSlider.onValueChanged.AddListener((a) =>
        {
            UpdateSFXVolume();
        });

        chatVolumeSlider.onValueChanged.AddListener((a) =>
        {
            UpdateChatVolume();
        });

        mouseSensitivitySliderX.onValueChanged.RemoveAllListeners();
        mouseSensitivitySliderX.onValueChanged.AddListener((a) =>
        {
            UpdateMouseSensivityX();
        });
        
        mouseSensitivitySliderY.onValueChanged.RemoveAllListeners();
        mouseSensitivitySliderY.onValueChanged.AddListener((a) =>
        {
            UpdateMouseSensivityY();
        });
    }

    private void SetupButton()
    {
        // RemoveAllListeners clears only listeners added from script, so repeated setup leaves one
        // handler per button.
        backButton.onClick.RemoveAllListeners();
        backButton.onClick.AddListener(CloseOptionUIPanel);
        
        settingsButton.onClick.RemoveAllListeners();
        // Tab IDs are settings 0, hotkeys 1, control 2, and 3 for the optional bearer button,
        // matched against WindowID.
        settingsButton.onClick.AddListener(() =>
        {
            ChangeOpenWindow(0);
        });

        hotkeyButton.onClick.RemoveAllListeners();
        hotkeyButton.onClick.AddListener(() =>
        {
           ChangeOpenWindow(1);
        });

        controlButton.onClick.RemoveAllListeners();
        controlButton.onClick.AddListener(() =>
        {
           ChangeOpenWindow(2);
        });
        if(bearerButton != null)
        {
        bearerButton.onClick.RemoveAllListeners();
        bearerButton.onClick.AddListener(() =>
        {
           ChangeOpenWindow(3);
        });
        }
        
    }

    private void SetupToggles()
    {
        muteMicrophoneToggle.onValueChanged.RemoveAllListeners();
        muteMicrophoneToggle.onValueChanged.AddListener((a) =>
        {
            UpdateMuteMicrophoneSetting();
        });

        // Without a device the toggle is hidden and the warning shown; RefreshAudioInputDropdown
        // updates both again on each open.
        if (micAvailable)
        {
            muteMicrophoneToggle.gameObject.SetActive(true);
            micUnavailableWarning.SetActive(false);
        }
        else
        {
            muteMicrophoneToggle.gameObject.SetActive(false);
            micUnavailableWarning.SetActive(true);
        }

        fullscreenToggle.onValueChanged.AddListener(SetFullscreenMode);
    }

    /// <summary>
    /// Reapplies currentResolution in the present mode, then switches mode; with 1920x1080 stored,
    /// turning the toggle on sets that size and then goes fullscreen.
    /// </summary>
    private void SetFullscreenMode(bool state)
    {
        Screen.SetResolution((int) currentResolution.x, (int) currentResolution.y, Screen.fullScreen);
        Screen.fullScreen = state;
    }

    private void SetupDropdown()
    {
        // Refreshed here and again on every Activate.
        RefreshAudioInputDropdown();
        audioInputDropdown.onValueChanged.RemoveAllListeners();
        audioInputDropdown.onValueChanged.AddListener(OnAudioInputDropdownValueChanged);

        // The output dropdown is optional; when it isn't assigned it is simply skipped.
        if (audioOutputDropdown != null)
        {
            RefreshAudioOutputDropdown();
            audioOutputDropdown.onValueChanged.RemoveAllListeners();
            audioOutputDropdown.onValueChanged.AddListener(OnAudioOutputDropdownValueChanged);
        }

        resolutionDropdown.ClearOptions();
        resolutionDropdown.AddOptions(new List<string>{"4K", "FHD", "HD"});
        // Shows the screen's resolution, as the player kept it from before, without applying one
        // (4K when the width is none of these).
        resolutionDropdown.value = Mathf.Max(0, new List<int>{3840, 1920, 1280}.IndexOf(Screen.width));
        // Keeps the real size even when the width matched no entry: 2560x1440 shows as 4K but
        // stays 2560x1440 until the player picks an entry.
        currentResolution = new Vector2Int(Screen.width, Screen.height);
        resolutionDropdown.RefreshShownValue();
        // The listener is attached only after the value is set, so showing the current resolution
        // never calls OnResolutionChange.
        resolutionDropdown.onValueChanged.RemoveAllListeners();
        resolutionDropdown.onValueChanged.AddListener(OnResolutionChange);

    }

    /// <summary>
    /// Rebuilds the microphone dropdown from currently-connected capture devices. Index 0 is the
    /// OS default; each subsequent entry is a device listed by name. The saved device is
    /// selected again if it is still connected.
    /// </summary>
    public void RefreshAudioInputDropdown()
    {
        if (audioInputDropdown == null) return;

        // labels and _audioInputDeviceNames grow together, so a dropdown index maps directly to a
        // device name; empty names are skipped in both.
        var labels = new List<string> { SystemDefaultLabel };
        _audioInputDeviceNames.Clear();
        _audioInputDeviceNames.Add(string.Empty);

        string[] devices = Microphone.devices;
        if (devices != null)
        {
            foreach (string name in devices)
            {
                if (string.IsNullOrEmpty(name)) continue;
                labels.Add(name);
                _audioInputDeviceNames.Add(name);
            }
        }

        audioInputDropdown.ClearOptions();
        audioInputDropdown.AddOptions(labels);

        // The chosen device is only applied when the user picks an entry.
        var savedInputName = MainManager.Instance != null && MainManager.Instance.UserProfileSettings != null
            ? MainManager.Instance.UserProfileSettings.inputDeviceName
            : null;

        // Start by assuming "System Default", then upgrade to the saved device if it's still
        // connected.
        int savedIndex = 0;
        if (!string.IsNullOrEmpty(savedInputName))
        {
            // Matched by name, not by the saved index, since indices shift as devices come and go:
            // devices A and B with B saved give entries Default, A, B and index 2.
            int match = _audioInputDeviceNames.IndexOf(savedInputName);
            if (match >= 0)
            {
                savedIndex = match;
            }
            else
            {
                Debug.LogWarning($"[UIOptionsMenu] Saved microphone '{savedInputName}' not currently available. Falling back to system default.");
            }
        }

        // Without notify, so a refresh neither dispatches MicDeviceChanged nor saves.
        audioInputDropdown.SetValueWithoutNotify(savedIndex);
        audioInputDropdown.RefreshShownValue();

        // Show the "no microphone" warning only while nothing is connected.
        bool micAvailable = devices != null && devices.Length > 0;
        if (micUnavailableWarning != null)
        {
            micUnavailableWarning.SetActive(!micAvailable);
        }
        // Hide the mute toggle until a microphone is connected.
        if (muteMicrophoneToggle != null)
        {
            muteMicrophoneToggle.gameObject.SetActive(micAvailable);
        }
    }

    /// <summary>
    /// Rebuilds the output (speaker) dropdown from the available audio-output devices and
    /// selects the saved one if it is still present.
    /// </summary>
    public void RefreshAudioOutputDropdown()
    {
        if (audioOutputDropdown == null) return;

        var labels = new List<string>();
        _audioOutputDeviceIds.Clear();
        _audioOutputDeviceNames.Clear();

        labels.Add(SystemDefaultLabel);
        _audioOutputDeviceIds.Add(string.Empty);
        _audioOutputDeviceNames.Add(string.Empty);

        // Only devices with a non-empty Id are listed, keeping the id and name lists aligned with
        // the labels.
        foreach (var device in VoiceChat.AudioOutputDevices.GetOutputDevices())
        {
            if (string.IsNullOrEmpty(device.Id)) continue;
            labels.Add(device.Name);
            _audioOutputDeviceIds.Add(device.Id);
            _audioOutputDeviceNames.Add(device.Name);
        }

        audioOutputDropdown.ClearOptions();
        audioOutputDropdown.AddOptions(labels);

        // No devices to choose between → disable the dropdown.
        audioOutputDropdown.interactable = VoiceChat.AudioOutputDevices.IsSupported && labels.Count > 1;

        // Prefer the saved device id; fall back to system default if it's no longer present.
        var savedId = MainManager.Instance != null && MainManager.Instance.UserProfileSettings != null
            ? MainManager.Instance.UserProfileSettings.outputDeviceId
            : null;

        int savedIndex = 0;
        if (!string.IsNullOrEmpty(savedId))
        {
            // Matched by id; the saved friendly name is stored but not used for matching.
            int match = _audioOutputDeviceIds.IndexOf(savedId);
            if (match >= 0)
            {
                savedIndex = match;
            }
            else
            {
                Debug.LogWarning($"[UIOptionsMenu] Saved output device not currently available. Falling back to system default.");
            }
        }

        // Without notify, so rebuilding neither switches the output nor saves.
        audioOutputDropdown.SetValueWithoutNotify(savedIndex);
        audioOutputDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Switches the audio output to the chosen device and saves the choice.
    /// </summary>
    /// <param name="index"></param>
    private void OnAudioOutputDropdownValueChanged(int index)
    {
        // Ignores indices outside the lists built by the last refresh.
        if (index < 0 || index >= _audioOutputDeviceIds.Count) return;

        string sinkId = _audioOutputDeviceIds[index];
        string friendlyName = _audioOutputDeviceNames[index];

        // The system-default entry has an empty id, so no switch is tried, yet the empty id is
        // still saved and the next refresh selects index 0.
        if (!string.IsNullOrEmpty(sinkId))
        {
            if (!VoiceChat.AudioOutputDevices.SetOutputAndActivate(sinkId))
            {
                Debug.LogWarning($"[UIOptionsMenu] Could not switch audio output to '{friendlyName}'.");
            }
        }

        // The choice is saved even when the switch fails.
        if (MainManager.Instance != null && MainManager.Instance.UserProfileSettings != null)
        {
            MainManager.Instance.UserProfileSettings.outputDeviceId = sinkId;
            MainManager.Instance.UserProfileSettings.outputDeviceName = friendlyName;
            MainManager.Instance.UserProfileSettings.Save();
        }
    }
    private void OnResolutionChange(int index)
    {
        switch (index)
        {
            // Index 0 and any unknown index both give 3840x2160; the dropdown built in
            // SetupDropdown has three entries.
            case 0:  // 4K
                currentResolution = new Vector2Int(3840, 2160);
                break;
            case 1:  // FHD
                currentResolution = new Vector2Int(1920, 1080);
                break;
            case 2:  // HD
                currentResolution = new Vector2Int(1280, 720);
                break;
            default:
                currentResolution = new Vector2Int(3840, 2160);
                break;
        }
        // Keeps the current fullscreen mode; only the size changes.
        Screen.SetResolution((int)currentResolution.x, (int)currentResolution.y, Screen.fullScreen);
    }

    private void OnAudioInputDropdownValueChanged(int index)
    {
        if (index < 0 || index >= _audioInputDeviceNames.Count) return;

        string deviceName = _audioInputDeviceNames[index];

        // Empty name = "(System Default)".
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicDeviceChanged, deviceName);

        if (MainManager.Instance != null && MainManager.Instance.UserProfileSettings != null)
        {
            // Both index and name are saved; RefreshAudioInputDropdown restores the choice by
            // name.
            MainManager.Instance.UserProfileSettings.inputDeviceIndex = index;
            MainManager.Instance.UserProfileSettings.inputDeviceName = deviceName;
            MainManager.Instance.UserProfileSettings.Save();
        }
    }
    private void ChangeOpenWindow(int nextOpenWindow)
    {
        // Deactivates by list position; if no window has the requested ID, none stays active and
        // activeWindowID keeps its old value.
        optionWindows[activeWindowID].Deactivate(); 

        foreach (var window in optionWindows)
        {
            if (window.WindowID == nextOpenWindow)
            {
                window.Activate();
                // Only the title changes here; the header icon keeps what InitiateWindows set.
                headerGUI.text = window.WindowTitle ?? "";
                activeWindowID = window.WindowID;
                break;
            }
        }
    }

    private void InitiateWindows()
    {
        foreach (var window in optionWindows)
        {
            // Window 0 is shown with its title and icon, and every other window is hidden; with no
            // window 0, activeWindowID stays at its default of 0.
            if (window.WindowID == 0)
            {
                window.Activate();
                headerGUI.text = window.WindowTitle ?? "";
                activeWindowID = window.WindowID;
                headerIcon.sprite = window.WindowIcon;
                continue;
            }
            window.Deactivate();
        }
    }

    public override void Activate(UIPanel previousPanel = null, object parameter = null, float overrideFadeTime = 0)
    {
        base.Activate(previousPanel, parameter, overrideFadeTime);
        // Enumerates devices again on each open, so devices plugged in since the last visit appear
        // and the saved ones are selected again.
        RefreshAudioInputDropdown();
        RefreshAudioOutputDropdown();
    }

    public override void Deactivate(float overrideFadeTime = 0)
    {
        base.Deactivate(overrideFadeTime);
    }

    /// <summary>
    /// Adds nothing to the base version, which UIWindow calls on activation and on a locale change.
    /// </summary>
    protected override void UpdateUI()
    {
        base.UpdateUI();
    }

}
