/// <summary>
/// Channel the voice packages are sent on.
/// </summary>
public enum PackageSendType
{
    Reliable,
    Unreliable
}
