/// <summary>
/// Identifies a room scenario, the group its spawned chairs and tables belong to. Set per
/// scenario prefab; no code names a value.
/// </summary>
public enum RoomScenarioID
{
}
