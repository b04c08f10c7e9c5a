/*
 * A ScriptableObject holding shared settings references, reached through a lazily loaded static
 * Instance.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
[CreateAssetMenu(fileName = "Config", menuName = "Miveno/Settings/Config", order = 1)]
public class Config : ScriptableObject
{
    private static Config instance;
    
    public AnimationLibrary AnimationLibrary;
    public AudioMixer MainAudioMixer;

    public static Config Instance
    {
        get
        {
            if (instance == null)
            {
                // Loads every Config asset from any Resources folder and keeps the first; if none
                // exists, instance stays null and the search repeats on the next access.
                var configs = Resources.LoadAll("", typeof(Config));
                foreach (var config in configs)
                {
                    instance = config as Config;
                    break;
                }
            }

            return instance;
        }
    }
    public VoiceChatSettings VoiceChatSettings = new VoiceChatSettings();
    public DevelopmentSettings DevelopmentSettings;
    public NetworkSettings NetworkSettings;
}
