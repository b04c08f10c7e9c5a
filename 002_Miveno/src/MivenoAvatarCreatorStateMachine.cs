/*
 * Adds a reset to the starting state. When Back is pressed with no earlier state, it opens the
 * avatar preview panel, closing other panels, and then the main menu before the base step runs.
 */
using ReadyPlayerMe;
using UnityEngine;

public class MivenoAvatarCreatorStateMachine : ReadyPlayerMe.AvatarCreatorStateMachine
{
    public void ResetState()
    {
        SetState(startingState);
    }

    public override void GoToPreviousState()
    {
        if (previousStates.Count == 0)
        {
            // Close the avatar creator
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel,
                new OpenPanelEventArgs(PanelID.AvatarPreview, closeOpenedPanels: true));
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel,
                new OpenPanelEventArgs(PanelID.MainMenu, closeOpenedPanels: false));
        }

        base.GoToPreviousState();
    }
}
