namespace Miveno
{
    /// <summary>
    /// Which avatar presets a selection window lists; None lists all.
    /// </summary>
    public enum OutfitGenderFilter
    {
        None,
        Male,
        Female
    }
}
