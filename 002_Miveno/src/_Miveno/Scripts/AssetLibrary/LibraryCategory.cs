namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Tabs of the asset library window; None selects nothing.
    /// </summary>
    public enum LibraryCategory
    {
        None,
        Didaktik_Charaktere,
        Didaktik_Methoden,
        Didaktik_Teams,
        Raumdesign_Objekte,
        Raumdesign_Szenarien,
        Raumdesign_Licht,
        Raumdesign_Farbe,
        Materialien_Objekte,
        Materialien_Dokumente
    }
}
