using System;
using ReadyPlayerMe.Core;
using UnityEngine;

namespace Miveno
{
    /// <summary>
    /// Downloads one Ready Player Me avatar (model and metadata) and hands it over as an
    /// AvatarPreset whose ReadyPlayerMeURL is the URL asked for.
    /// </summary>
    public class AvatarDownloadWrapper
    {
        public string Url { get; }

        public AvatarDownloadWrapper(string url)
        {
            Url = url;
        }

        /// <summary>
        /// Starts the download; onLoaded gets (url, preset), onFailed gets (url, error).
        /// </summary>
        public void LoadAvatarData(Action<string, AvatarPreset> onLoaded, Action<string, string> onFailed)
        {
            var loader = new AvatarObjectLoader();
            loader.OnCompleted += (sender, args) =>
            {
                AvatarPreset preset = ScriptableObject.CreateInstance<AvatarPreset>();
                preset.name = args.Avatar.name;
                preset.ReadyPlayerMeURL = Url;
                preset.AvatarPrefab = args.Avatar;
                preset.AvatarMetadata = args.Metadata;
                onLoaded(Url, preset);
            };
            loader.OnFailed += (sender, args) => onFailed(Url, args.Message);
            loader.LoadAvatar(Url);
        }
    }
}
