/// <summary>
/// Emote animations of the AnimationLibrary; None (no animation playing) is the synced idle value.
/// The emotes are chosen per button and library entry; no code names one.
/// </summary>
public enum EAnimationID
{
    None
}
