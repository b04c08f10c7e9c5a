using UnityEngine;

namespace _Miveno.Scripts.VoiceChat
{
    /// <summary>The room's shared distance roll-off for 3D voices (avatars speaking, the peers' voices).</summary>
    public static class RoomAudioRange
    {
        /// <summary>
        /// Gives <paramref name="source"/> the room roll-off: full volume within 1 m, fading linearly to silence at
        /// the voice chat's maxPlayerAudioDistance (15 m when there is no voice chat).
        /// </summary>
        public static void Apply(AudioSource source)
        {
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 1f;
            source.maxDistance = VoiceChatManager.Instance != null ? VoiceChatManager.Instance.maxPlayerAudioDistance : 15f;
        }
    }
}
