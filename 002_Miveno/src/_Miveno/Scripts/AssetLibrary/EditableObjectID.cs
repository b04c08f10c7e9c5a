namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Which editing menu an editable object opens (set per asset).
    /// </summary>
    public enum EditableObjectID
    {
        RoundedWall
    }
}
