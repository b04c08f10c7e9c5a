// Stand-in of Unity's UnityEngine.Playables: graphs and playables keep their inputs, weights, time and speed; a playing
// graph advances its playing nodes' time by the frame's delta times their speed after each frame. No pose is evaluated.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3
    }

    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    /// <summary>Stand-in: the node a playable handle points at.</summary>
    internal sealed class PlayableNode
    {
        internal PlayableGraph.Data graph;
        internal object payload;
        internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
        internal readonly List<float> weights = new List<float>();
        internal double time;
        internal double speed = 1.0;
        internal PlayState state = PlayState.Playing;
        internal bool destroyed;
        internal bool Valid => !destroyed && graph != null && !graph.destroyed;
    }

    public struct PlayableHandle
    {
        internal PlayableNode m_node;

        public static PlayableHandle Null => default(PlayableHandle);
        public bool IsValid() => m_node != null && m_node.Valid;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct PlayableGraph
    {
        internal sealed class Data
        {
            internal string name;
            internal bool destroyed;
            internal bool playing;
            internal DirectorUpdateMode mode = DirectorUpdateMode.GameTime;
            internal readonly List<PlayableNode> nodes = new List<PlayableNode>();
            static readonly List<Data> s_live = new List<Data>();

            static Data()
            {
                Engine.AfterFrame += Advance;
                Engine.OnReset += s_live.Clear;
            }

            internal Data()
            {
                s_live.Add(this);
            }

            /// <summary>Playing graphs not in Manual mode move the time of their playing nodes on.</summary>
            static void Advance()
            {
                s_live.RemoveAll(d => d.destroyed);
                foreach (Data d in s_live.ToArray())
                {
                    // DSPClock graphs advance by Time.unscaledDeltaTime here, unlike Unity, which
                    // follows the audio DSP clock in that mode.
                    float dt = d.mode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
                    if (!d.playing || d.mode == DirectorUpdateMode.Manual)
                    {
                        continue;
                    }
                    foreach (PlayableNode n in d.nodes)
                    {
                        if (n.Valid && n.state == PlayState.Playing)
                        {
                            n.time += dt * n.speed;
                        }
                    }
                    d.nodes.RemoveAll(n => n.destroyed);
                }
            }
        }

        internal Data m_data;

        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name) => new PlayableGraph { m_data = new Data { name = name } };

        public bool IsValid() => m_data != null && !m_data.destroyed;
        public bool IsPlaying() => IsValid() && m_data.playing;
        public string GetEditorName() => m_data?.name;
        public DirectorUpdateMode GetTimeUpdateMode() => m_data != null ? m_data.mode : DirectorUpdateMode.GameTime;

        public void Destroy()
        {
            if (m_data != null)
            {
                m_data.destroyed = true;
            }
        }

        public void Play() => Set(d => d.playing = true);
        public void Stop() => Set(d => d.playing = false);
        public void SetTimeUpdateMode(DirectorUpdateMode value) => Set(d => d.mode = value);

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable where V : struct, IPlayable => destination.ConnectInput(destinationInputPort, source, sourceOutputPort);

        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable => input.DisconnectInput(inputPort);

        void Set(System.Action<Data> change)
        {
            if (m_data != null)
            {
                change(m_data);
            }
        }

        internal PlayableHandle NewNode(object payload, int inputCount)
        {
            PlayableNode n = new PlayableNode { graph = m_data, payload = payload };
            m_data?.nodes.Add(n);
            for (int i = 0; i < inputCount; i++)
            {
                n.inputs.Add(null);
                n.weights.Add(0f);
            }
            return new PlayableHandle { m_node = m_data != null ? n : null };
        }
    }

    public struct Playable : IPlayable
    {
        readonly PlayableHandle m_handle;

        internal Playable(PlayableHandle handle)
        {
            m_handle = handle;
        }

        public static Playable Null => default(Playable);
        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(graph.NewNode(null, inputCount));
        public PlayableHandle GetHandle() => m_handle;
    }

    /// <summary>The members every playable has; the values are stored on the playable's node.</summary>
    public static class PlayableExtensions
    {
        static PlayableNode Node<U>(U p) where U : struct, IPlayable => p.GetHandle().IsValid() ? p.GetHandle().m_node : null;

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();

        public static void Destroy<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null)
            {
                n.destroyed = true;
            }
        }

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable)?.inputs.Count ?? 0;

        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            while (n != null && n.inputs.Count < value)
            {
                n.inputs.Add(null);
                n.weights.Add(0f);
            }
            if (n != null && n.inputs.Count > value)
            {
                n.inputs.RemoveRange(value, n.inputs.Count - value);
                n.weights.RemoveRange(value, n.weights.Count - value);
            }
        }

        public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            return n != null && inputIndex >= 0 && inputIndex < n.inputs.Count
                ? new Playable(new PlayableHandle { m_node = n.inputs[inputIndex] }) : Playable.Null;
        }

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            return n != null && inputIndex >= 0 && inputIndex < n.weights.Count ? n.weights[inputIndex] : 0f;
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null && inputIndex >= 0 && inputIndex < n.weights.Count)
            {
                n.weights[inputIndex] = weight;
            }
        }

        /// <summary>Appends an input and returns its index.</summary>
        public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n == null)
            {
                return -1;
            }
            // sourceOutputIndex is ignored because outputs are not modelled, so one source may
            // feed any number of inputs, unlike Unity, where each output port takes a single
            // connection.
            n.inputs.Add(Node(sourcePlayable));
            n.weights.Add(weight);
            return n.inputs.Count - 1;
        }

        public static bool ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n == null || inputIndex < 0)
            {
                return false;
            }
            if (inputIndex >= n.inputs.Count)
            {
                playable.SetInputCount(inputIndex + 1);
            }
            // As in AddInput, sourceOutputIndex plays no part, so the source's output ports are
            // neither checked nor used.
            n.inputs[inputIndex] = Node(sourcePlayable);
            n.weights[inputIndex] = weight;
            return true;
        }

        public static void DisconnectInput<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null && inputIndex >= 0 && inputIndex < n.inputs.Count)
            {
                n.inputs[inputIndex] = null;
            }
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable)?.time ?? 0.0;
        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable => Node(playable)?.speed ?? 0.0;
        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable => Node(playable)?.state ?? PlayState.Paused;

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null)
            {
                n.time = value;
            }
        }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null)
            {
                n.speed = value;
            }
        }

        public static void Play<U>(this U playable) where U : struct, IPlayable => SetState(playable, PlayState.Playing);
        public static void Pause<U>(this U playable) where U : struct, IPlayable => SetState(playable, PlayState.Paused);

        static void SetState<U>(U playable, PlayState state) where U : struct, IPlayable
        {
            PlayableNode n = Node(playable);
            if (n != null)
            {
                n.state = state;
            }
        }
    }
}
