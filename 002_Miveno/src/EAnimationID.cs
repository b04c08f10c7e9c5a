/// <summary>
/// Animations the AnimationLibrary looks up; None plays nothing. The others are the emotes the
/// emote panel and wheel offer.
/// </summary>
public enum EAnimationID
{
    None,
    Wave,
    Clap,
    Cheer,
    ThumbsUp,
    RaiseHand,
    Nod,
    ShakeHead,
    Dance
}
