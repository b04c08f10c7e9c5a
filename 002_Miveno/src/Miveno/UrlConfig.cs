namespace Miveno
{
    /// <summary>
    /// Avatar download URL settings of the UserAvatarManager; serialized there, read by nothing.
    /// </summary>
    [System.Serializable]
    public class UrlConfig
    {
    }
}
