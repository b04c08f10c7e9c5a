// Stand-in of Unity's AudioSettings (UnityEngine): the output rate at which an AudioSource without a clip runs its
// OnAudioFilterRead filters.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}
