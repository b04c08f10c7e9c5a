// Stand-in of Unity's Input System package (UnityEngine.InputSystem): PlayerInput and an action's callback context.
namespace UnityEngine.InputSystem
{
    /// <summary>Sends its actions' input to the project's handlers.</summary>
    public partial class PlayerInput : MonoBehaviour
    {
    }

    public partial class InputAction
    {
        /// <summary>What an action handler gets: the action's current value.</summary>
        public partial struct CallbackContext
        {
            readonly object m_value;

            /// <summary>Host API: a context carrying the given value (a Vector2, a float, a bool...).</summary>
            public CallbackContext(object value)
            {
                m_value = value;
            }

            public TValue ReadValue<TValue>() where TValue : struct => m_value is TValue v ? v : default;

            public bool ReadValueAsButton() => m_value is bool b ? b : m_value is float f && f >= 0.5f;
        }
    }
}
