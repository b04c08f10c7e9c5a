using _Miveno.Scripts.AssetLibrary;
using UnityEngine;

public class CircleRS : MonoBehaviour
{
    [Header("Maximum Amount")] [SerializeField] [Min(0)]
    private int maxAmount = 10;

    private bool chairsOnly = false;

    private int RoomScenarioID;

    [SerializeField] private GameObject StuhlPrefab;
    [SerializeField] private GameObject TischPrefab;

    private int StuhlAssetID, TischAssetID;

    // Start is called before the first frame update
    private void Start()
    {
        StuhlAssetID = GetAssetIDFromGameObject(StuhlPrefab);
        TischAssetID = GetAssetIDFromGameObject(TischPrefab);
    }

    public int GetAssetIDFromGameObject(GameObject go)
    {
        for (var i = 0; i < AssetLibraryManager.Instance.AssetLibrary.Assets.Count; i++)
            if (AssetLibraryManager.Instance.AssetLibrary.Assets[i].gameObject.name == go.name)
                return i;
        // Returns the index into the asset list, or -1 when no asset matches by name.
        return -1;
    }

    public void setRoomScenarioID(int id)
    {
        RoomScenarioID = id;
    }

    public void CreateCircleRoomScenario(int count = 0)
    {
        DestroyCurrentScenario();

        // count is capped at maxAmount but not checked for zero; with 0 the loop does not run and
        // angleStep is infinity, unused.
        if (count > maxAmount) count = maxAmount;

        // Berechne den Winkel zwischen den Tischen
        var angleStep = 360f / count;
        // Radius grows with the count so spacing stays roughly constant; 10 tables give a radius
        // of 4.2, 10 chairs alone 3.0.
        var radius = chairsOnly ? count * 0.3f : count * 0.42f;

        // Position für den ersten Tisch
        float angle = 90;

        // Schleife für die Positionierung der Tische
        for (var i = 0; i < count; i++)
        {
            // Berechne die Position des aktuellen Tisches
            var x = Mathf.Cos(angle * Mathf.Deg2Rad);
            var z = Mathf.Sin(angle * Mathf.Deg2Rad);
            var tablePosition = new Vector3(x, 0, z) * radius + transform.position;

            var direction = (transform.position - tablePosition).normalized;
            var lookrotation = Quaternion.LookRotation(direction);

            // Erstelle das Tisch-Prefab und setze die Position und Rotation
            if (chairsOnly)
            {
                RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, tablePosition, lookrotation);
            }
            else
            {
                var rotation = Quaternion.Euler(0, -angle, 0);
                RoomScenario.Instance.SpawnPrefab(RoomScenarioID, TischAssetID, tablePosition, rotation);

                // Erstelle das Stuhl-Prefab und setze die Position und Rotation mit einer Verschiebung nach außen
                var stuhlOffset = Quaternion.Euler(0, -angle, 0) * new Vector3(1f, 0, 0);
                var stuhlPosition = tablePosition + stuhlOffset;

                var stuhlDirection = transform.position - stuhlPosition;
                var stuhlRotation = Quaternion.LookRotation(stuhlDirection);
                RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, stuhlPosition, stuhlRotation);
            }


            // Aktualisiere den Winkel
            angle = angle - angleStep;
        }
    }

    public void DestroyCurrentScenario()
    {
        RoomScenario.Instance.RequestDespawnScenario(RoomScenarioID);
    }

    public void SetChairsOnly(bool state)
    {
        chairsOnly = state;
    }
}
