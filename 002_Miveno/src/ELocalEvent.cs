/// <summary>
/// Events about one object, sent with its instance id.
/// </summary>
public enum ELocalEvent
{
    PlayerObjectSetupCompleted
}
