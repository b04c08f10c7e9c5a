// Stand-in of Unity's legacy UnityEngine.Input, driven by the console player (or tests) through its QueueKey/SetAxis host methods.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_pending = new List<KeyValuePair<KeyCode, bool>>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static string s_pendingString = "";
        static Vector2 s_pendingDelta, s_pendingScroll;

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static string inputString { get; private set; } = "";
        public static bool anyKey => s_held.Count > 0;
        public static bool anyKeyDown => s_down.Count > 0;
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static int touchCount => 0;

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        /// <summary>Host side: the key goes down (true) or up (false) at the start of the next frame.</summary>
        public static void QueueKey(KeyCode key, bool down)
        {
            lock (s_pending)
            {
                s_pending.Add(new KeyValuePair<KeyCode, bool>(key, down));
            }
        }

        /// <summary>Host side: text typed during the next frame (Input.inputString).</summary>
        public static void QueueString(string text)
        {
            lock (s_pending)
            {
                s_pendingString += text;
            }
        }

        /// <summary>Host side: during the next frame the mouse moves by delta ("Mouse X"/"Mouse Y") and the wheel turns by scroll.</summary>
        public static void QueueMouse(Vector2 delta, Vector2 scroll)
        {
            lock (s_pending)
            {
                s_pendingDelta += delta;
                s_pendingScroll += scroll;
            }
        }

        /// <summary>Host side: sets an axis value (e.g. "Horizontal", "Mouse X") until changed.</summary>
        public static void SetAxis(string axisName, float value) => s_axes[axisName] = value;

        internal static void BeginFrame()
        {
            s_down.Clear();
            s_up.Clear();
            lock (s_pending)
            {
                // One change per key per frame, so a press and release queued together span two frames.
                List<KeyValuePair<KeyCode, bool>> later = new List<KeyValuePair<KeyCode, bool>>();
                HashSet<KeyCode> seen = new HashSet<KeyCode>();
                foreach (KeyValuePair<KeyCode, bool> p in s_pending)
                {
                    if (!seen.Add(p.Key))
                    {
                        later.Add(p);
                        continue;
                    }
                    if (p.Value && s_held.Add(p.Key))
                    {
                        s_down.Add(p.Key);
                    }
                    else if (!p.Value && s_held.Remove(p.Key))
                    {
                        s_up.Add(p.Key);
                    }
                }
                s_pending.Clear();
                s_pending.AddRange(later);
                inputString = s_pendingString;
                s_pendingString = "";
                s_axes["Mouse X"] = s_pendingDelta.x;
                s_axes["Mouse Y"] = s_pendingDelta.y;
                mouseScrollDelta = s_pendingScroll;
                s_pendingDelta = s_pendingScroll = Vector2.zero;
            }
        }

        internal static void ResetState()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_axes.Clear();
            lock (s_pending)
            {
                s_pending.Clear();
                s_pendingString = "";
                s_pendingDelta = s_pendingScroll = Vector2.zero;
            }
            inputString = "";
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }
}
