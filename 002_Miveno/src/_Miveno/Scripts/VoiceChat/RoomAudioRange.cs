using UnityEngine;

namespace _Miveno.Scripts.VoiceChat
{
    /// <summary>The room's shared distance roll-off for 3D voices (avatars speaking).</summary>
    public static class RoomAudioRange
    {
        /// <summary>Gives <paramref name="source"/> the room roll-off. The values are a later job.</summary>
        public static void Apply(AudioSource source) { }
    }
}
