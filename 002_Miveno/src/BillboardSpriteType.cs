/// <summary>
/// Kind of a linked database file, picking the billboard shown over its object.
/// </summary>
public enum BillboardSpriteType
{
    video,
    audio,
    text,
    image,
    pdf,
    web,
    defaultFile
}
