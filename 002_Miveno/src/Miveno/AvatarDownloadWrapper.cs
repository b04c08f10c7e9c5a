using System;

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
        }
    }
}
