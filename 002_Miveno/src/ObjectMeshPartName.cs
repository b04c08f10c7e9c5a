/// <summary>
/// Category of a colourable mesh part; parts of one object are grouped by it. Gestell, Strebe and
/// Basis are frame parts that keep their colour (only a reset changes them).
/// </summary>
public enum ObjectMeshPartName
{
    Gestell,
    Strebe,
    Basis,
    Sitz,
    Lehne,
    Tischplatte,
    Tischbein,
    Topf
}
