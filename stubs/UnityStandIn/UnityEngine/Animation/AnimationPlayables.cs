// Stand-in of Unity's UnityEngine.Animations playables: clip, mixer, layer mixer and output keep what they are given; nothing is evaluated yet.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        PlayableHandle m_handle;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) =>
            new AnimationClipPlayable { m_handle = graph.NewNode(clip, 0) };

        public PlayableHandle GetHandle() => m_handle;
        public AnimationClip GetAnimationClip() => m_handle.m_node?.payload as AnimationClip;
        public static implicit operator Playable(AnimationClipPlayable p) => new Playable(p.m_handle);
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        PlayableHandle m_handle;

        public static AnimationMixerPlayable Null => default(AnimationMixerPlayable);

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0) =>
            new AnimationMixerPlayable { m_handle = graph.NewNode(null, inputCount) };

        public PlayableHandle GetHandle() => m_handle;
        public static implicit operator Playable(AnimationMixerPlayable p) => new Playable(p.m_handle);
    }

    public struct AnimationLayerMixerPlayable : IPlayable
    {
        PlayableHandle m_handle;

        public static AnimationLayerMixerPlayable Null => default(AnimationLayerMixerPlayable);

        public static AnimationLayerMixerPlayable Create(PlayableGraph graph, int inputCount = 0) =>
            new AnimationLayerMixerPlayable { m_handle = graph.NewNode(new Dictionary<uint, AvatarMask>(), inputCount) };

        public PlayableHandle GetHandle() => m_handle;
        public static implicit operator Playable(AnimationLayerMixerPlayable p) => new Playable(p.m_handle);

        /// <summary>
        /// Any layer index and a null mask are stored here, whereas Unity throws for an index not
        /// below the mixer's input count and for a null mask.
        /// </summary>
        public void SetLayerMaskFromAvatarMask(uint layerIndex, AvatarMask mask)
        {
            if (m_handle.m_node?.payload is Dictionary<uint, AvatarMask> masks)
            {
                masks[layerIndex] = mask;
            }
        }
    }

    /// <summary>The graph's output into an Animator.</summary>
    public struct AnimationPlayableOutput
    {
        sealed class Data
        {
            internal string name;
            internal Animator target;
            internal Playable source;
        }

        Data m_data;

        public static AnimationPlayableOutput Null => default(AnimationPlayableOutput);

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) =>
            new AnimationPlayableOutput { m_data = new Data { name = name, target = target } };

        public bool IsOutputValid() => m_data != null;
        public Animator GetTarget() => m_data?.target;
        public Playable GetSourcePlayable() => m_data != null ? m_data.source : Playable.Null;

        public void SetSourcePlayable<V>(V value) where V : struct, IPlayable
        {
            if (m_data != null)
            {
                m_data.source = new Playable(value.GetHandle());
            }
        }
    }
}
