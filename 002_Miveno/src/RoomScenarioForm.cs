/// <summary>
/// Seating layout of a room scenario; Default means none chosen yet.
/// </summary>
public enum RoomScenarioForm
{
    Default,
    ColumnRow,
    U_Form,
    O_Form
}
