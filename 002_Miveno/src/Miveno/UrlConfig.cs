namespace Miveno
{
    /// <summary>
    /// Avatar download URL settings of the UserAvatarManager (not read yet).
    /// </summary>
    [System.Serializable]
    public class UrlConfig
    {
    }
}
