/*
 * Final state: activating and deactivating it only log, and reading NextState throws
 * InvalidOperationException.
 */
using UnityEngine;
using ReadyPlayerMe;

public class EndState : State
{
    public override StateType StateType => StateType.EndState;
    public override StateType NextState { get { throw new System.InvalidOperationException("The end state has no next state."); } }

    public override void ActivateState()
    {
        Debug.Log("Reached End State");
    }
    public override void DeactivateState()
    {
        Debug.Log("Deactivate End State");
    }
}
