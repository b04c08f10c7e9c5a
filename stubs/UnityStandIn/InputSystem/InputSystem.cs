// Stand-in of Unity's Input System package (UnityEngine.InputSystem): PlayerInput and an action's callback context.
// An action's value is read each frame from the console player's keys and mouse (the legacy Input state).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Sends its actions' input to the project's handlers: while enabled, each frame an action's value
    /// changes, the method bound to it in the inspector gets a callback context with the new value.
    /// </summary>
    public partial class PlayerInput : MonoBehaviour
    {
        /// <summary>The inspector's event list: an action and the method (by name, on a target) its callbacks call.</summary>
        public List<ActionEvent> actionEvents = new List<ActionEvent>();

        [Serializable]
        public class ActionEvent
        {
            public InputAction action;
            public Object target;
            public string method;
            [NonSerialized] internal object value;

            public ActionEvent(InputAction action, Object target, string method)
            {
                this.action = action;
                this.target = target;
                this.method = method;
            }
        }

        private void OnEnable()
        {
            foreach (ActionEvent e in actionEvents)
            {
                e.value = e.action.ReadValueAsObject();
            }
        }

        private void Update()
        {
            foreach (ActionEvent e in actionEvents.ToArray())
            {
                object value = e.action.ReadValueAsObject();
                if (!Equals(value, e.value) && e.target != null)
                {
                    e.value = value;
                    e.target.GetType().GetMethod(e.method).Invoke(e.target, new object[] { new InputAction.CallbackContext(value) });
                }
            }
        }
    }

    public partial class InputAction
    {
        readonly Func<object> m_read;

        /// <summary>Host API: an action whose value (a Vector2, a float, a bool...) read gives from the keys and mouse.</summary>
        public InputAction(string name, Func<object> read)
        {
            this.name = name;
            m_read = read;
        }

        public string name { get; }

        public object ReadValueAsObject() => m_read();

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
