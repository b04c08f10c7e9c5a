// Stand-in of Unity's Canvas, CanvasGroup, RectTransformUtility and a minimal Camera (UnityEngine).
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public bool pixelPerfect { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, where this call brings every canvas's layout and
        /// geometry up to date, so nothing is rebuilt here.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        /// <summary>False when an enabled group from t up has the flag off, up to a group that ignores its parents.</summary>
        internal static bool Allows(Transform t, System.Func<CanvasGroup, bool> flag)
        {
            for (; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !flag(g))
                    {
                        return false;
                    }
                    if (g.enabled && g.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }
    }

    public partial class Camera : Behaviour
    {
        public static Camera main =>
            Engine.s_gameObjects.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
                .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public static partial class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        /// <summary>On a world-space canvas, which is not projected here, the point is the mouse's: inside when the console player hovers the rect or a child.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Canvas canvas = rect.GetComponentInParent<Canvas>(true);
            if (canvas != null && canvas.rootCanvas.renderMode == RenderMode.WorldSpace)
            {
                GameObject hovered = ConsolePlayer.HoveredObject;
                return hovered != null && hovered.transform.IsChildOf(rect);
            }
            // Unlike Unity, which tests against the rect's projected world corners, this test
            // ignores rotation, scale and the canvas scale factor, and never uses cam.
            return ScreenRect(rect).Contains(screenPoint);
        }

        /// <summary>Stand-in helper: the screen rectangle from anchors, pivot, size and position alone (layout groups are not run).</summary>
        public static Rect ScreenRect(RectTransform rt)
        {
            RectTransform p = rt.parent as RectTransform;
            if (p == null || rt.GetComponent<Canvas>() != null && rt.GetComponent<Canvas>().isRootCanvas)
            {
                return new Rect(0, 0, Screen.width, Screen.height);
            }
            Rect pr = ScreenRect(p);
            float x0 = pr.x + pr.width * rt.anchorMin.x, x1 = pr.x + pr.width * rt.anchorMax.x;
            float y0 = pr.y + pr.height * rt.anchorMin.y, y1 = pr.y + pr.height * rt.anchorMax.y;
            Vector2 size = new Vector2(x1 - x0, y1 - y0) + rt.sizeDelta;
            Vector2 pivotPoint = new Vector2(x0 + (x1 - x0) * rt.pivot.x, y0 + (y1 - y0) * rt.pivot.y) + rt.anchoredPosition;
            return new Rect(pivotPoint - Vector2.Scale(size, rt.pivot), size);
        }
    }
}
