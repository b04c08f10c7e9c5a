using UnityEngine;

namespace _Miveno.Scripts
{
    /// <summary>
    /// Keyboard shortcuts of the room. Text inputs block them while the user types.
    /// </summary>
    public class HotkeyController : MonoBehaviour
    {
        public static HotkeyController Instance;

        /// <summary>True while a text input holds the keyboard; hotkeys are then ignored.</summary>
        public bool HotkeysBlocked { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void BlockHotkeys(bool block)
        {
            HotkeysBlocked = block;
        }
    }
}
