/// <summary>
/// A door a DoorSensor opens and closes.
/// </summary>
public interface IDoor
{
    void Open();
    void Close();
}
