/*
 * Lets a tester fire avatar Animator triggers from the number row: keys 1 to 9 and 0 each set one
 * fixed trigger on the serialized Animator during Update.
 */
using UnityEngine;

public class TestAvatarController : MonoBehaviour
{
    [SerializeField] private Animator m_animator;

    void Update()
    {
        // The else-if chain fires at most one trigger per frame; if several keys go down in the
        // same frame, the first one checked wins, so pressing 1 and 5 together sets only
        // happy_trigger.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            m_animator.SetTrigger("happy_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            m_animator.SetTrigger("frustrated_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            m_animator.SetTrigger("raise_hand_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            m_animator.SetTrigger("thinking_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            m_animator.SetTrigger("nod_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            m_animator.SetTrigger("start_sit_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            m_animator.SetTrigger("unsure_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            m_animator.SetTrigger("stand_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            m_animator.SetTrigger("adult_point_trigger");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            m_animator.SetTrigger("adult_explaining_trigger");
        }
    }

    /// <summary>
    /// Returns the same Animator the key handlers drive.
    /// </summary>
    public Animator GetAnimator()
    {
        return m_animator;
    }
}
