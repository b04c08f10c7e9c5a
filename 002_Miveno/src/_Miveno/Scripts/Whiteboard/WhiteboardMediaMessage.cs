using Mirror;

namespace _Miveno.Scripts.Whiteboard
{
    /// <summary>
    /// A whiteboard shows another media object: sent by the uploader, relayed by the server to all
    /// clients, which load it on their board of that name.
    /// </summary>
    public struct WhiteboardMediaMessage : NetworkMessage
    {
        public string whiteboardName;
        public int mediaId;
    }
}
