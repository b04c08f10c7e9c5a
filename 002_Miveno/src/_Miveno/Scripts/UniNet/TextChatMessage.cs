using Mirror;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// A text chat line: a client sends its text to the server, which adds the sender's username and
    /// sends it to every client.
    /// </summary>
    public struct TextChatMessage : NetworkMessage
    {
        public string username;
        public string text;
    }
}
