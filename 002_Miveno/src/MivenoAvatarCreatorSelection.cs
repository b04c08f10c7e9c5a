/*
 * Shows each processed avatar in the full-body preview box before the base processing runs, and
 * makes the save button call Save directly.
 */
using ReadyPlayerMe.Core;
using UnityEngine;

public class MivenoAvatarCreatorSelection : ReadyPlayerMe.AvatarCreatorSelection
{
    protected override void ProcessAvatar(GameObject avatar)
    {
        Miveno.AvatarPreviewBox.Instance.ShowAvatarPreview(avatar, Miveno.CameraCaptureMode.FullBodyCamera, "");
        base.ProcessAvatar(avatar);
    }
    
    protected override void OnSaveButton()
    {
        Save();
    }
}
