using System.Collections.Generic;
using Mirror;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// The server's voice peer list sent to all clients: parallel lists of peer ids and their
    /// connection ids.
    /// </summary>
    public struct PeerListSyncArgs : NetworkMessage
    {
        public List<short> PeerIDs;
        public List<int> ConnectionIDs;

        public PeerListSyncArgs(List<short> peerIDs, List<int> connectionIDs)
        {
            PeerIDs = peerIDs;
            ConnectionIDs = connectionIDs;
        }
    }
}
