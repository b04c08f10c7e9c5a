namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Library section an asset belongs to (set per asset).
    /// </summary>
    public enum AssetLibraryCategory
    {
        Raumdesign_Objekte,
        Materialien_Objekte,
        Didaktik_Charaktere
    }
}
