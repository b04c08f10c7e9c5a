namespace _Miveno.Scripts.Whiteboard
{
    /// <summary>
    /// Kind of media loaded on a whiteboard; None before any, File for anything unrecognised.
    /// </summary>
    public enum ContentType
    {
        None,
        File,
        Video,
        Audio,
        Image,
        Document
    }
}
