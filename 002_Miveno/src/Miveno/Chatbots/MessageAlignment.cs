namespace Miveno.Chatbots
{
    /// <summary>Side of a chat bubble: LEFT for the AI and info bubbles, RIGHT for the user.</summary>
    public enum MessageAlignment
    {
        LEFT,
        RIGHT
    }
}
