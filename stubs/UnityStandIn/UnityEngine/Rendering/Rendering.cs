// Stand-in of Unity's rendering objects (UnityEngine): renderers, meshes, material properties, render textures, Graphics, ScreenCapture, Camera rays.
// Nothing is drawn: render textures hold no pixels, and a screenshot is a blank PNG of the screen's size.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>A renderer with a shared material; `material` makes the renderer's own copy on first use, as Unity does.</summary>
    public partial class Renderer : Component
    {
        Material m_instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (m_instance == null || m_instance != sharedMaterial)
                {
                    m_instance = new Material(sharedMaterial);
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
            set
            {
                m_instance = value;
                sharedMaterial = value;
            }
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    /// <summary>A skinned renderer: its mesh and the blend shape weights set on it.</summary>
    public partial class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> m_weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        public void SetBlendShapeWeight(int index, float value) => m_weights[index] = value;
        public float GetBlendShapeWeight(int index) => m_weights.TryGetValue(index, out float w) ? w : 0f;
    }

    /// <summary>A mesh: bounds and named blend shapes (no geometry).</summary>
    public partial class Mesh : Object
    {
        readonly List<string> m_blendShapes = new List<string>();

        public Bounds bounds { get; set; }
        public int blendShapeCount => m_blendShapes.Count;
        public int GetBlendShapeIndex(string blendShapeName) => m_blendShapes.IndexOf(blendShapeName);
        public string GetBlendShapeName(int shapeIndex) => m_blendShapes[shapeIndex];

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!m_blendShapes.Contains(shapeName))
            {
                m_blendShapes.Add(shapeName);
            }
        }
    }

    /// <summary>Material properties beyond colour and main texture (core's part); "_MainTex" and "_BaseMap" are the main texture.</summary>
    public partial class Material
    {
        Dictionary<string, Texture> m_textures;

        public int renderQueue { get; set; } = 2000;

        public bool HasProperty(string name) => name == "_MainTex" || name == "_Color" || (m_textures != null && m_textures.ContainsKey(name));

        public void SetTexture(string name, Texture value)
        {
            if (name == "_MainTex" || name == "_BaseMap")
            {
                mainTexture = value;
                return;
            }
            m_textures = m_textures ?? new Dictionary<string, Texture>();
            m_textures[name] = value;
        }

        public Texture GetTexture(string name) =>
            name == "_MainTex" || name == "_BaseMap" ? mainTexture : m_textures != null && m_textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        DefaultHDR = 9
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    /// <summary>A render target of a size; it holds no pixels.</summary>
    public partial class RenderTexture : Texture
    {
        bool m_created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format)
        {
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool IsCreated() => m_created;

        public bool Create()
        {
            m_created = true;
            return true;
        }

        public void Release()
        {
            m_created = false;
        }
    }

    public static partial class Graphics
    {
        /// <summary>Copies a texture into a render target; render targets hold no pixels in the stand-in, so nothing happens.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public static partial class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size (nothing is rendered) to the path, relative to the working directory.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            try
            {
                int s = Mathf.Max(1, superSize);
                File.WriteAllBytes(Path.GetFullPath(filename), new Texture2D(Screen.width * s, Screen.height * s).EncodeToPNG());
            }
            catch (System.Exception e)
            {
                Debug.LogError("ScreenCapture: cannot write " + filename + ": " + e.Message);
            }
        }
    }

    /// <summary>A perspective camera: rays through screen points from its transform.</summary>
    public partial class Camera
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (2f * pos.x / Mathf.Max(1, Screen.width) - 1f) * t * aspect;
            float y = (2f * pos.y / Mathf.Max(1, Screen.height) - 1f) * t;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }
}
