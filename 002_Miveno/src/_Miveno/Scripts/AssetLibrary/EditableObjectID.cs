namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Which editing menu an editable object opens (set per asset); no code names a value.
    /// </summary>
    public enum EditableObjectID
    {
    }
}
