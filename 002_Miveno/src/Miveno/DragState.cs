namespace Miveno
{
    /// <summary>
    /// Phase of a drag carried by DragInputArgs. No code names a phase yet.
    /// </summary>
    public enum DragState
    {
    }
}
