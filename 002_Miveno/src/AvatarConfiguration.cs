using _Miveno.Scripts.AssetLibrary;
using UnityEngine;

public class AvatarConfiguration : MonoBehaviour
{
    [SerializeField] private string avatarName;
    [SerializeField] public string openAiVoiceId = "alloy";

    /// <summary>
    /// ElevenLabs voice_id used when this avatar speaks. Leave empty to use the configured default.
    /// </summary>
    [Tooltip("ElevenLabs voice_id for this avatar. Empty = use the config default.")]
    [SerializeField] public string elevenLabsVoiceId = "";
    private string id;
    /// <summary>
    /// Public field, so the inspector or other scripts can set it directly without a getter.
    /// </summary>
    public bool childSizeAvatar = false;

    public string GetAvatarName()
    {
        return avatarName;
    }

    public string GetElevenLabsVoiceId()
    {
        return elevenLabsVoiceId;
    }

    /// <summary>
    /// Prefer the character id of the attached asset library object. Falls back to the id set on the instance.
    /// </summary>
    public string GetId()
    {
        // A null or empty library id falls through to the id field, and so does a missing
        // AssetLibraryObject.
        var item = GetComponent<AssetLibraryObject>();
        if (item != null)
        {
            var fromLibrary = item.GetCharacterId();
            if (!string.IsNullOrEmpty(fromLibrary))
            {
                return fromLibrary;
            }
        }
        return id;
    }
}
