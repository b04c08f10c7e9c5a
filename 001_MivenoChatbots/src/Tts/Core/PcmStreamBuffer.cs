namespace Miveno.Chatbots.Tts.Core
{
    /// <summary>
    /// Thread-safe FIFO of PCM float samples, shared between a streaming producer
    /// (WebSocket thread) and a consumer (Unity audio thread via OnAudioFilterRead).
    /// Pure .NET - no allocations per read/write once the ring has grown.
    /// </summary>
    public class PcmStreamBuffer
    {
        /// <summary>
        /// One lock guards every field, so the producer and the audio thread never see a
        /// half-updated head, tail or count.
        /// </summary>
        private readonly object _lock = new object();
        private float[] _buffer;
        private int _head; // read index
        private int _tail; // write index
        private int _count;
        private bool _complete;

        public PcmStreamBuffer(int initialCapacity = 24000)
        {
            // The floor of 16 keeps the ring non-empty, so the modulo in Write and Read never
            // divides by zero and doubling always grows it.
            _buffer = new float[System.Math.Max(16, initialCapacity)];
        }

        public void Write(float[] src, int count)
        {
            if (src == null || count <= 0) return;
            lock (_lock)
            {
                // Growth happens before any sample is written, so the tail never laps the head and
                // unread samples are never overwritten.
                EnsureCapacity(_count + count);
                for (int i = 0; i < count; i++)
                {
                    _buffer[_tail] = src[i];
                    _tail = (_tail + 1) % _buffer.Length;
                }
                _count += count;
            }
        }

        /// <summary>
        /// Reads up to <paramref name="count"/> samples; any shortfall is
        /// zero-filled so the caller always receives exactly <paramref name="count"/>.
        /// Returns the number of real (non-padded) samples copied.
        /// </summary>
        public int Read(float[] dst, int count)
        {
            if (dst == null) return 0;
            lock (_lock)
            {
                // A negative count copies nothing and pads nothing; a count larger than dst will
                // throw.
                int toCopy = System.Math.Min(count, _count);
                for (int i = 0; i < toCopy; i++)
                {
                    dst[i] = _buffer[_head];
                    _head = (_head + 1) % _buffer.Length;
                }
                // Padding with silence lets the audio callback play a full frame even while the
                // stream is still arriving.
                for (int i = toCopy; i < count; i++)
                {
                    dst[i] = 0f;
                }
                _count -= toCopy;
                return toCopy;
            }
        }

        public void Complete()
        {
            lock (_lock)
            {
                _complete = true;
            }
        }

        /// <summary>True once the producer has signalled end-of-stream.</summary>
        public bool IsComplete
        {
            get { lock (_lock) { return _complete; } }
        }

        public int Available
        {
            get { lock (_lock) { return _count; } }
        }

        /// <summary>True when the producer is done AND the ring is empty.</summary>
        public bool IsDrained
        {
            get { lock (_lock) { return _complete && _count == 0; } }
        }

        private void EnsureCapacity(int needed)
        {
            if (needed <= _buffer.Length) return;

            // Doubling keeps growth amortised; for example, capacity 16 with 40 samples needed
            // grows to 32 and then 64.
            int newCap = _buffer.Length * 2;
            while (newCap < needed) newCap *= 2;

            var newBuf = new float[newCap];
            // Unread samples are copied out in read order starting at index 0, which unwraps a
            // ring that had wrapped around.
            for (int i = 0; i < _count; i++)
            {
                newBuf[i] = _buffer[(_head + i) % _buffer.Length];
            }
            _buffer = newBuf;
            _head = 0;
            // After the copy the data is contiguous, so the next write index is simply the count.
            _tail = _count;
        }
    }
}
