// Stand-in of Unity's GPU read-back (UnityEngine.Rendering) and GraphicsFormat (UnityEngine.Experimental.Rendering); NativeArray is in Unity.Collections/.
// A read-back yields a Texture2D's pixels, or blank pixels of a render texture's size, on the next frame.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityStandIn;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8_SRGB = 3,
        R8G8B8A8_SRGB = 4,
        R8_UNorm = 5,
        R8G8B8_UNorm = 7,
        R8G8B8A8_UNorm = 8
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        byte[] m_data;

        internal AsyncGPUReadbackRequest(byte[] data, int width, int height)
        {
            m_data = data;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// done is already true when Request returns, while in Unity a request completes only on a
        /// later frame.
        /// </summary>
        public bool done => true;
        public bool hasError => m_data == null;
        public int width { get; }
        public int height { get; }
        public int layerCount => 1;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct =>
            new NativeArray<T>(MemoryMarshal.Cast<byte, T>(m_data ?? new byte[0]).ToArray());
    }

    public static partial class AsyncGPUReadback
    {
        /// <summary>
        /// mipIndex is ignored, and the size is always that of the full texture, while Unity reads
        /// the mip level it is given.
        /// </summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            AsyncGPUReadbackRequest req = src == null ? default(AsyncGPUReadbackRequest) : new AsyncGPUReadbackRequest(Pixels(src, dstFormat), src.width, src.height);
            if (callback != null)
            {
                Engine.Post(() => callback(req));
            }
            return req;
        }

        /// <summary>The texture's pixels (bottom row first) in an 8-bit format: Alpha8, RGB24, RGBA32, ARGB32 or BGRA32.</summary>
        static byte[] Pixels(Texture src, TextureFormat format)
        {
            int bpp = format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
            byte[] data = new byte[src.width * src.height * bpp];
            if (!(src is Texture2D t))
            {
                return data;
            }
            Color32[] px = t.GetPixels32();
            for (int i = 0; i < px.Length; i++)
            {
                Color32 c = px[i];
                byte[] v = format == TextureFormat.Alpha8 ? new[] { c.a } : format == TextureFormat.RGB24 ? new[] { c.r, c.g, c.b }
                    : format == TextureFormat.ARGB32 ? new[] { c.a, c.r, c.g, c.b } : format == TextureFormat.BGRA32 ? new[] { c.b, c.g, c.r, c.a }
                    : new[] { c.r, c.g, c.b, c.a };
                Array.Copy(v, 0, data, i * bpp, bpp);
            }
            return data;
        }
    }
}
