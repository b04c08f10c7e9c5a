using Adrenak.UniVoice;
using Mirror;

namespace _Miveno.Scripts.UniNet
{
    /// <summary>
    /// One voice audio segment from a sender to a recipient, relayed by the server. SpatialAudio
    /// false means the sender makes an announcement, played in 2D.
    /// </summary>
    public struct AudioSegmentNetworkMessage : NetworkMessage
    {
        public short sender;
        public short recipient;
        public int segmentIndex;
        public int frequency;
        public int channelCount;
        public float[] samples;
        public bool SpatialAudio;

        public AudioSegmentNetworkMessage(short sender, short recipient, ChatroomAudioSegment segment, bool spatialAudio)
        {
            this.sender = sender;
            this.recipient = recipient;
            segmentIndex = segment.segmentIndex;
            frequency = segment.frequency;
            channelCount = segment.channelCount;
            samples = segment.samples;
            SpatialAudio = spatialAudio;
        }
    }
}
