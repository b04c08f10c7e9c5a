/*
 * Drives the shared preview box's camera from the avatar creator's zoom hooks. The default zoom
 * follows the body type. On a full-body avatar, a category change picks the full-body camera for
 * the FullBody category and the face camera for any other.
 */
using ReadyPlayerMe;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;
using UnityEngine;

public class MivenoCategoryUICreator : CategoryUICreator
{
    protected override void DefaultZoom()
    {
        if (bodyType == BodyType.HalfBody)
        {
            Miveno.AvatarPreviewBox.Instance.SetCameraCaptureMode(Miveno.CameraCaptureMode.HalfBodyCamera);
        }
        else
        {
            Miveno.AvatarPreviewBox.Instance.SetCameraCaptureMode(Miveno.CameraCaptureMode.FullBodyCamera);
        }
    }

    protected override void SwitchZoomByCategory(Category category)
    {
        // Half-body avatars keep their current camera when the category changes.
        if (bodyType != BodyType.HalfBody)
        {
            if (category == Category.FullBody)
            {
                Miveno.AvatarPreviewBox.Instance.SetCameraCaptureMode(Miveno.CameraCaptureMode.FullBodyCamera);
            }
            else
            {
                Miveno.AvatarPreviewBox.Instance.SetCameraCaptureMode(Miveno.CameraCaptureMode.FaceCamera);
            }
        }
    }
}
