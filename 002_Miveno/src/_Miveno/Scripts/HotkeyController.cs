using UnityEngine;

namespace _Miveno.Scripts
{
    /// <summary>
    /// The room's keyboard shortcuts: Escape closes the open windows (CloseUIWindow). Blocked while
    /// a text field has the focus.
    /// </summary>
    public class HotkeyController : MonoBehaviour
    {
        public static HotkeyController Instance;

        public bool HotkeysBlocked { get; private set; }

        private void Awake() { Instance = this; }

        private void Update()
        {
            if (!HotkeysBlocked && Input.GetKeyDown(KeyCode.Escape))
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIWindow, null);
        }

        public void BlockHotkeys(bool block) { HotkeysBlocked = block; }
    }
}
