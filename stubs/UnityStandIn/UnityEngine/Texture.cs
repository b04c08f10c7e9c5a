// Stand-in of Unity's Texture, Texture2D (pixels in memory), Sprite and a minimal Material (UnityEngine).
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public partial class Texture2D : Texture
    {
        Color32[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
        {
        }

        public TextureFormat format { get; private set; }
        public bool isReadable => true;

        public bool Reinitialize(int w, int h) => Resize(w, h);

        public bool Resize(int w, int h)
        {
            width = Math.Max(0, w);
            height = Math.Max(0, h);
            m_pixels = new Color32[width * height];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                m_pixels[y * width + x] = color;
            }
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says,
        /// while Unity clamps or repeats them according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        /// <summary>
        /// This stub takes the nearest pixel with no blending, unlike Unity, which filters between
        /// the neighbouring pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * (width - 1) + 0.5f), (int)(v * (height - 1) + 0.5f));

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < m_pixels.Length && i < colors.Length; i++)
            {
                m_pixels[i] = colors[i];
            }
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        public Color[] GetPixels() => Array.ConvertAll(m_pixels, c => (Color)c);
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length));
        public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();

        /// <summary>The raw RGBA32 bytes, bottom row first (for encoders and decoders of later libraries).</summary>
        public byte[] GetRawTextureData()
        {
            byte[] b = new byte[m_pixels.Length * 4];
            for (int i = 0; i < m_pixels.Length; i++)
            {
                b[i * 4] = m_pixels[i].r;
                b[i * 4 + 1] = m_pixels[i].g;
                b[i * 4 + 2] = m_pixels[i].b;
                b[i * 4 + 3] = m_pixels[i].a;
            }
            return b;
        }

        /// <summary>
        /// Apply does nothing here, because reads come straight from the pixel array, while Unity
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        public static Texture2D whiteTexture
        {
            get
            {
                Texture2D t = new Texture2D(4, 4);
                t.SetPixels32(Array.ConvertAll(new Color32[16], c => new Color32(255, 255, 255, 255)));
                return t;
            }
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// The bounds are always centred on zero here, whatever the pivot is, while in Unity the
        /// centre moves with the pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = Vector2.Scale(pivot, rect.size),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
                name = texture != null ? texture.name : ""
            };
        }
    }

    public partial class Material : Object
    {
        public Material(Material source)
        {
            if (source != null)
            {
                name = source.name;
                color = source.color;
                mainTexture = source.mainTexture;
            }
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }
}
