// Stand-in of Unity's ImageConversion (UnityEngine): PNG/JPG decoding with StbImageSharp and encoding with StbImageWriteSharp.
// Unity's pixel rows run bottom first; image files run top first, so rows are flipped both ways.
using System;
using System.IO;
using UnityEngine.Experimental.Rendering;
using StbRead = StbImageSharp;
using StbWrite = StbImageWriteSharp;

namespace UnityEngine
{
    public static partial class ImageConversion
    {
        /// <summary>Decodes a PNG or JPG into the texture (resized to the image); false if the data is no image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            StbRead.ImageResult img;
            try
            {
                img = StbRead.ImageResult.FromMemory(data, StbRead.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.Reinitialize(img.Width, img.Height);
            Color32[] px = new Color32[img.Width * img.Height];
            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    px[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            }
            tex.SetPixels32(px);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex) => Encode(tex.GetRawTextureData(), tex.width, tex.height, 4, 0, -1);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75) => Encode(tex.GetRawTextureData(), tex.width, tex.height, 4, 0, quality);

        /// <summary>Encodes raw pixel rows (bottom row first) of an 8-bit R, RG, RGB or RGBA format as JPG.</summary>
        public static byte[] EncodeArrayToJPG(byte[] array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0, int quality = 75)
        {
            int comp = format == GraphicsFormat.R8G8B8A8_UNorm || format == GraphicsFormat.R8G8B8A8_SRGB ? 4
                : format == GraphicsFormat.R8G8B8_UNorm || format == GraphicsFormat.R8G8B8_SRGB ? 3 : 1;
            return Encode(array, (int)width, (int)height, comp, (int)rowBytes, quality);
        }

        /// <summary>quality &lt; 0 writes PNG, else JPG of that quality (1..100).</summary>
        static byte[] Encode(byte[] raw, int width, int height, int comp, int rowBytes, int quality)
        {
            int row = width * comp, stride = rowBytes > 0 ? rowBytes : row;
            byte[] top = new byte[row * height];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(raw, (height - 1 - y) * stride, top, y * row, row);
            }
            StbWrite.ColorComponents cc = comp == 4 ? StbWrite.ColorComponents.RedGreenBlueAlpha
                : comp == 3 ? StbWrite.ColorComponents.RedGreenBlue : StbWrite.ColorComponents.Grey;
            using (MemoryStream ms = new MemoryStream())
            {
                StbWrite.ImageWriter w = new StbWrite.ImageWriter();
                if (quality < 0)
                {
                    w.WritePng(top, width, height, cc, ms);
                }
                else
                {
                    w.WriteJpg(top, width, height, cc, ms, Mathf.Clamp(quality, 1, 100));
                }
                return ms.ToArray();
            }
        }
    }
}
