using Miveno.Chatbots.Tts.Core;
using UnityEngine;

namespace _Miveno.Scripts.Chatbots.Tts
{
    /// <summary>
    /// Sits beside the AudioSource an avatar speaks with and plays the stream TtsService fills:
    /// on the audio thread it reads the 24 kHz mono PCM from the buffer and writes it, resampled,
    /// into every output channel (silence while the stream lags behind).
    /// </summary>
    public class TtsStreamOutput : MonoBehaviour
    {
        /// <summary>The stream playing, null when none.</summary>
        public PcmStreamBuffer Buffer { get; private set; }

        /// <summary>True once samples of the current stream were played.</summary>
        public bool Heard { get; private set; }

        private double _phase;
        private float[] _input = new float[0];
        private int _outputRate;

        private void Awake() { _outputRate = AudioSettings.outputSampleRate; }

        public void Begin(PcmStreamBuffer buffer)
        {
            Buffer = buffer;
            Heard = false;
            _phase = 0;
        }

        private void OnAudioFilterRead(float[] data, int channels)
        {
            PcmStreamBuffer buffer = Buffer;
            if (buffer == null)
                return;
            int frames = data.Length / channels;
            double step = (double)TtsService.PcmRate / _outputRate;
            int count = (int)(_phase + frames * step);
            if (_input.Length < count + 1)
                _input = new float[count + 1];
            if (buffer.Read(_input, count) > 0)
                Heard = true;
            for (int f = 0; f < frames; f++)
            {
                float sample = count > 0 ? _input[Mathf.Min((int)(_phase + f * step), count - 1)] : 0f;
                for (int c = 0; c < channels; c++)
                    data[f * channels + c] = sample;
            }
            _phase = _phase + frames * step - count;
        }
    }
}
