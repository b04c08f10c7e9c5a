/// <summary>
/// Animations the AnimationLibrary looks up; None plays nothing.
/// </summary>
public enum EAnimationID
{
    None
}
