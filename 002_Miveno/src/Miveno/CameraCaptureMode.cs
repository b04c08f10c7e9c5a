namespace Miveno
{
    /// <summary>
    /// Framing of the avatar preview: whole body, upper body or face.
    /// </summary>
    public enum CameraCaptureMode
    {
        FullBodyCamera,
        HalfBodyCamera,
        FaceCamera
    }
}
