// Stand-in of Unity's UnityEngine.Behaviour (enabled state with OnEnable/OnDisable).
using UnityStandIn;

namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool m_enableCalled;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (m_go != null && m_go.activeInHierarchy && this is MonoBehaviour mb)
                {
                    if (value)
                    {
                        Engine.EnableBehaviour(mb);
                    }
                    else
                    {
                        Engine.DisableBehaviour(mb);
                    }
                }
            }
        }

        public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy && !m_destroyed;
    }
}
