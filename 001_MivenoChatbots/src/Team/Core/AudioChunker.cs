using System;
using System.Collections.Generic;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Splits a TTS payload into chunks of at most maxChunkSize bytes so each chunk
    /// fits under a message size cap. Pure .NET.
    /// </summary>
    public static class AudioChunker
    {
        public static List<byte[]> Split(byte[] data, int maxChunkSize)
        {
            var result = new List<byte[]>();
            // A non-positive chunk size returns an empty list, because otherwise the loop would
            // never advance.
            if (data == null || data.Length == 0 || maxChunkSize <= 0) return result;
            for (int offset = 0; offset < data.Length; offset += maxChunkSize)
            {
                // The last chunk holds the remainder; for example, 10 bytes at size 4 give chunks
                // of 4, 4 and 2 bytes.
                int size = Math.Min(maxChunkSize, data.Length - offset);
                var part = new byte[size];
                Array.Copy(data, offset, part, 0, size);
                result.Add(part);
            }
            return result;
        }
    }

    /// <summary>
    /// Collects numbered TTS chunk parts keyed by turn id and reassembles them once
    /// every part has arrived. Out-of-order and duplicate parts are tolerated. Pure .NET.
    /// </summary>
    public class AudioReassembler
    {
        private class Buffer
        {
            public int Count;
            public byte[][] Parts;
            public int Received;
        }

        private readonly Dictionary<int, Buffer> _buffers = new Dictionary<int, Buffer>();

        /// <summary>
        /// Stores one part. Returns true when all parts of the turn are now present.
        /// Safe to call again after completion to read the assembled payload.
        /// </summary>
        public bool Add(int turnId, int index, int count, byte[] chunk)
        {
            // Parts with an out-of-range index, a non-positive count or a null chunk are dropped,
            // so Parts is never indexed out of bounds.
            if (count <= 0 || index < 0 || index >= count || chunk == null) return false;
            if (!_buffers.TryGetValue(turnId, out var buf))
            {
                // The first part to arrive fixes Count; later parts that declare a different count
                // are still checked against this first value.
                buf = new Buffer { Count = count, Parts = new byte[count][], Received = 0 };
                _buffers[turnId] = buf;
            }
            // A later part may declare a larger count; its index is checked against the stored one.
            if (index >= buf.Count) return false;
            // A duplicate index keeps the first copy and is not counted again, so Received never
            // exceeds Count.
            if (buf.Parts[index] == null)
            {
                buf.Parts[index] = chunk;
                buf.Received++;
            }
            return buf.Received == buf.Count;
        }

        /// <summary>Concatenates a complete turn's parts; returns null while incomplete.</summary>
        public byte[] TryTake(int turnId)
        {
            if (!_buffers.TryGetValue(turnId, out var buf) || buf.Received != buf.Count) return null;
            int total = 0;
            for (int i = 0; i < buf.Count; i++) total += buf.Parts[i].Length;
            var result = new byte[total];
            int offset = 0;
            for (int i = 0; i < buf.Count; i++)
            {
                Array.Copy(buf.Parts[i], 0, result, offset, buf.Parts[i].Length);
                offset += buf.Parts[i].Length;
            }
            // The buffer is removed after assembly, so a second TryTake for the same turn returns
            // null.
            _buffers.Remove(turnId);
            return result;
        }

        /// <summary>
        /// Incomplete turns are held until Forget or Clear is called.
        /// </summary>
        public void Forget(int turnId) => _buffers.Remove(turnId);

        public void Clear() => _buffers.Clear();
    }
}
