// Stand-in of Mirror's NetworkMessage: the marker interface of message structs.
namespace Mirror
{
    /// <summary>Implemented by message types sent with Send/SendToAll and received by registered handlers.</summary>
    public interface NetworkMessage
    {
    }
}
