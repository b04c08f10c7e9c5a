// Stand-in of Unity's physics (UnityEngine): colliders, rigidbody, character controller, rays and layer masks.
// A ray cast from the camera hits what the console player hovers; contacts come from bounds (Contacts.cs).
using System;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>A collider; its bounds are the unit cube around its transform, scaled.</summary>
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public partial class MeshCollider : Collider
    {
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public partial class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
    }

    /// <summary>A box around its transform: center and size in local space, scaled.</summary>
    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    /// <summary>
    /// Moves its transform by the motion given; a downward move stops on top of the highest solid
    /// collider below it (then it is grounded). Walls are not detected.
    /// </summary>
    public partial class CharacterController : Collider
    {
        public bool isGrounded { get; private set; }
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => new Bounds(transform.position + center, new Vector3(2 * radius, height, 2 * radius));

        public void Move(Vector3 motion)
        {
            Vector3 to = transform.position + motion;
            float bottom = bounds.min.y, newBottom = bottom + motion.y;
            float ground = float.NegativeInfinity;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                Bounds b = c.bounds;
                if (c != this && c.enabled && !c.isTrigger && !c.transform.IsChildOf(transform) && b.max.y <= bottom + 1e-4f
                    && b.max.y > newBottom && to.x >= b.min.x && to.x <= b.max.x && to.z >= b.min.z && to.z <= b.max.z)
                {
                    ground = Mathf.Max(ground, b.max.y);
                }
            }
            isGrounded = motion.y < 0f && ground > float.NegativeInfinity;
            if (isGrounded)
            {
                to.y += ground - newBottom;
            }
            transform.position = to;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.GetComponent<Rigidbody>() : null;
    }

    /// <summary>A collision contact as OnCollisionEnter/Exit receive it.</summary>
    public partial class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>Layer masks and layer names; the names beyond Unity's built-in layers are set by the host (the project's tag manager).</summary>
    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };

        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                mask |= l >= 0 ? 1 << l : 0;
            }
            return mask;
        }

        /// <summary>Stand-in hook: names a user layer (8..31), as the project's tag manager would.</summary>
        public static void SetLayerName(int layer, string layerName)
        {
            s_names[layer] = layerName;
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public const int IgnoreRaycastLayer = 4;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// The project casts from the camera through the mouse: the ray hits the object the console player hovers, when it
        /// (or a parent) has an enabled collider on a layer in the mask within maxDistance; the hit point is the one `hover` gave, else the bounds' centre.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            GameObject hovered = ConsolePlayer.HoveredObject;
            Collider c = hovered != null && hovered.activeInHierarchy ? hovered.GetComponentsInParent<Collider>().FirstOrDefault(x => x.enabled) : null;
            if (c == null || (layerMask & (1 << c.gameObject.layer)) == 0 || Vector3.Distance(ray.origin, c.bounds.center) > maxDistance)
            {
                return false;
            }
            // The centre's texture coordinate on a quad or plane is (0.5, 0.5).
            hitInfo = new RaycastHit { collider = c, point = ConsolePlayer.HoveredPoint ?? c.bounds.center, normal = -ray.direction, distance = Vector3.Distance(ray.origin, c.bounds.center),
                textureCoord = new Vector2(0.5f, 0.5f) };
            return true;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers) => 0;
    }
}
