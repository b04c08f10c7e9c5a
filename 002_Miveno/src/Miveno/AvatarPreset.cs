using ReadyPlayerMe.Core;
using UnityEngine;

namespace Miveno
{
    /// <summary>
    /// A ready avatar: its Ready Player Me URL (its identity), the model prefab, its metadata
    /// (outfit gender) and the profile image for the selection buttons.
    /// </summary>
    [CreateAssetMenu(fileName = "AvatarPreset", menuName = "Miveno/AvatarPreset")]
    public class AvatarPreset : ScriptableObject
    {
        public string ReadyPlayerMeURL;
        public GameObject AvatarPrefab;
        public AvatarMetadata AvatarMetadata;
        [SerializeField] private Sprite profileImage;

        public Sprite GetAvatarProfileImage()
        {
            return profileImage;
        }
    }
}
