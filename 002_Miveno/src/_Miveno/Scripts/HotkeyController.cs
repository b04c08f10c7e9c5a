using UnityEngine;

namespace _Miveno.Scripts
{
    /// <summary>The room's keyboard shortcuts; blocked while a text field has the focus.</summary>
    public class HotkeyController : MonoBehaviour
    {
        public static HotkeyController Instance;

        public bool HotkeysBlocked { get; private set; }

        private void Awake() { Instance = this; }

        public void BlockHotkeys(bool block) { HotkeysBlocked = block; }
    }
}
