// Stand-in of UniVoice (Adrenak.UniVoice): the chatroom network contract, audio input/output contracts, audio
// segments, per-peer settings, and the ChatroomAgent that routes audio between them.
using System;
using System.Collections.Generic;

namespace Adrenak.UniVoice
{
    /// <summary>A piece of audio sent between peers.</summary>
    [Serializable]
    public struct ChatroomAudioSegment
    {
        public int segmentIndex;
        public int frequency;
        public int channelCount;
        public float[] samples;
    }

    /// <summary>What this client does with one peer: muteThem = don't play their audio, muteSelf = don't send them ours.</summary>
    [Serializable]
    public partial class ChatroomPeerSettings
    {
        public bool muteThem;
        public bool muteSelf;
    }

    /// <summary>The network a chatroom runs on: room and peer events, and sending audio segments.</summary>
    public interface IChatroomNetwork : IDisposable
    {
        event Action OnCreatedChatroom;

        event Action<Exception> OnChatroomCreationFailed;

        event Action OnClosedChatroom;

        event Action<short> OnJoinedChatroom;

        event Action<Exception> OnChatroomJoinFailed;

        event Action OnLeftChatroom;

        event Action<short> OnPeerJoinedChatroom;

        event Action<short> OnPeerLeftChatroom;

        event Action<short, ChatroomAudioSegment> OnAudioReceived;

        event Action<short, ChatroomAudioSegment> OnAudioSent;

        short OwnID { get; }

        List<short> PeerIDs { get; }

        void HostChatroom(object data = null);

        void CloseChatroom(object data = null);

        void JoinChatroom(object data = null);

        void LeaveChatroom(object data = null);

        void SendAudioSegment(short peerID, ChatroomAudioSegment data);
    }

    /// <summary>A source of this client's audio: raises OnSegmentReady(segmentIndex, samples) for each recorded segment.</summary>
    public interface IAudioInput : IDisposable
    {
        event Action<int, float[]> OnSegmentReady;

        int Frequency { get; }

        int ChannelCount { get; }
    }

    /// <summary>Plays one peer's audio.</summary>
    public interface IAudioOutput : IDisposable
    {
        void Feed(ChatroomAudioSegment segment);
    }

    /// <summary>Makes the output for a peer who joins (segmentLength: samples per segment, 0 while none was recorded).</summary>
    public interface IAudioOutputFactory
    {
        IAudioOutput Create(int frequency, int channelCount, int segmentLength);
    }

    /// <summary>
    /// Routes audio: a joining peer gets settings and an output at once; input segments go to every peer not
    /// muteSelf while MuteSelf is off; received segments are fed to the sender's output unless muteThem or
    /// MuteOthers. A peer who leaves, or leaving/closing the room, removes the outputs.
    /// </summary>
    public partial class ChatroomAgent : IDisposable
    {
        public ChatroomAgent(IChatroomNetwork network, IAudioInput input, IAudioOutputFactory outputFactory)
        {
            Network = network;
            AudioInput = input;
            AudioOutputFactory = outputFactory;
            Network.OnPeerJoinedChatroom += AddPeer;
            Network.OnPeerLeftChatroom += RemovePeer;
            Network.OnLeftChatroom += RemoveAllPeers;
            Network.OnClosedChatroom += RemoveAllPeers;
            Network.OnAudioReceived += Receive;
            AudioInput.OnSegmentReady += Send;
        }

        int m_segmentLength;

        public IChatroomNetwork Network { get; }

        public IAudioInput AudioInput { get; }

        public IAudioOutputFactory AudioOutputFactory { get; }

        public bool MuteSelf { get; set; }

        public bool MuteOthers { get; set; }

        public Dictionary<short, ChatroomPeerSettings> PeerSettings { get; } = new Dictionary<short, ChatroomPeerSettings>();

        public Dictionary<short, IAudioOutput> PeerOutputs { get; } = new Dictionary<short, IAudioOutput>();

        public void Dispose()
        {
            Network.OnPeerJoinedChatroom -= AddPeer;
            Network.OnPeerLeftChatroom -= RemovePeer;
            Network.OnLeftChatroom -= RemoveAllPeers;
            Network.OnClosedChatroom -= RemoveAllPeers;
            Network.OnAudioReceived -= Receive;
            AudioInput.OnSegmentReady -= Send;
            RemoveAllPeers();
            AudioInput.Dispose();
        }

        void AddPeer(short id)
        {
            if (!PeerSettings.ContainsKey(id))
            {
                PeerSettings[id] = new ChatroomPeerSettings();
            }
            if (!PeerOutputs.ContainsKey(id))
            {
                PeerOutputs[id] = AudioOutputFactory.Create(AudioInput.Frequency, AudioInput.ChannelCount, m_segmentLength);
            }
        }

        void RemovePeer(short id)
        {
            PeerSettings.Remove(id);
            if (PeerOutputs.TryGetValue(id, out IAudioOutput output))
            {
                PeerOutputs.Remove(id);
                output?.Dispose();
            }
        }

        void RemoveAllPeers()
        {
            foreach (short id in new List<short>(PeerSettings.Keys))
            {
                RemovePeer(id);
            }
            foreach (short id in new List<short>(PeerOutputs.Keys))
            {
                RemovePeer(id);
            }
        }

        void Send(int segmentIndex, float[] samples)
        {
            m_segmentLength = samples != null ? samples.Length : 0;
            if (MuteSelf)
            {
                return;
            }
            ChatroomAudioSegment segment = new ChatroomAudioSegment
            {
                segmentIndex = segmentIndex,
                frequency = AudioInput.Frequency,
                channelCount = AudioInput.ChannelCount,
                samples = samples
            };
            foreach (KeyValuePair<short, ChatroomPeerSettings> peer in new List<KeyValuePair<short, ChatroomPeerSettings>>(PeerSettings))
            {
                if (!peer.Value.muteSelf)
                {
                    Network.SendAudioSegment(peer.Key, segment);
                }
            }
        }

        void Receive(short peerID, ChatroomAudioSegment segment)
        {
            if (MuteOthers || (PeerSettings.TryGetValue(peerID, out ChatroomPeerSettings settings) && settings.muteThem))
            {
                return;
            }
            if (PeerOutputs.TryGetValue(peerID, out IAudioOutput output) && output != null)
            {
                output.Feed(segment);
            }
        }
    }
}
