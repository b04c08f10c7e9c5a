/*
 * Builds a U-shaped layout into one room scenario: a base line of Columen seats plus two arms of
 * up to Row seats each. Every seat is a chair with an optional desk. creatNewScenario derives
 * Columen and Row from the requested count. CreateRoomScenario then despawns the old scenario and
 * picks the spacing by mode, and spawnDesksAndChairs places everything through
 * RoomScenario.Instance. Asset IDs are resolved by prefab name in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using _Miveno.Scripts.AssetLibrary;

public class UShapeRS : MonoBehaviour
{
    [Header("Desk Maximum Dimensions")]
    [SerializeField] private int MaxRow = 5;
    [SerializeField] private int MaxColumen = 5;
    [SerializeField] private Vector3 deskOffset = new Vector3(2.5f, 0, 2.5f);
    [SerializeField] private Vector3 chairtableOffset = new Vector3(1f, 0, 0);
    [SerializeField] private Vector3 MainchairRotation = new Vector3(0, 0, 0);

    [Header("Chaironly Maximum Dimensions")]
    [SerializeField] private int MaxChairOnlyRow = 5;
    [SerializeField] private int MaxChairOnlyColumen = 5;
    [SerializeField] private Vector3 chairOnlyOffset = new Vector3(1.5f, 0, 1.5f);    

    private int Row;
    private int Columen;
    [SerializeField] private bool chairsOnly;
    [SerializeField] private bool updowndirection;
    private int RoomScenarioID;

    [SerializeField] private GameObject StuhlPrefab;
    [SerializeField] private GameObject TischPrefab;
    private int StuhlAssetID;
    private int TischAssetID;

    private int anzahlp;
    private bool istGerade;

    private void Start()
    {
        StuhlAssetID = GetAssetIDFromGameObject(StuhlPrefab);
        TischAssetID = GetAssetIDFromGameObject(TischPrefab);
    }

    public int GetAssetIDFromGameObject(GameObject go)
    {
        for (int i = 0; i < AssetLibraryManager.Instance.AssetLibrary.Assets.Count; i++)

            if (AssetLibraryManager.Instance.AssetLibrary.Assets[i].gameObject.name == go.name)
                return i;

        return -1;
    }

    public void setRoomScenarioID(int id)
    {
        this.RoomScenarioID = id;
    }

    private void CreateRoomScenario()
    {
        DestroyCurrentScenario();
        if (chairsOnly)
        {
            spawnDesksAndChairs(chairOnlyOffset);
        }
        else
        {
            spawnDesksAndChairs(deskOffset);
        }
    }

    private void spawnDesksAndChairs(Vector3 offset)
    {
        Quaternion rot = transform.rotation;
        Vector3 middlepos = transform.position;

        // Shifts the start back by half the base length so the base is centred near this object.
        // These offsets use world axes and do not follow the object's rotation.
        if (updowndirection)
        {
            middlepos += new Vector3(0, 0, -(Columen * (offset.z / 2)));
        }
        else
        {
            middlepos += new Vector3(-(Columen * (offset.x / 2)), 0, 0);
        }

        for (int i = 0; i < Columen; i++)
        {
            Vector3 pos;
            if (updowndirection)
            {
                pos = (new Vector3(0, 0, i * offset.z) + middlepos);
            }
            else
            {
                pos = (new Vector3(i * offset.x, 0, 0) + middlepos);
            }
            RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, pos, rot * Quaternion.Euler(MainchairRotation));
            spawnDesk(pos, rot * Quaternion.Euler(MainchairRotation));
        }
        // With offset (2.5,0,2.5), Columen 3 and updowndirection off, the base seats sit at x
        // -3.75, -1.25 and 1.25 relative to the object. The arms sit at x -6.25 and 3.75, one step
        // beyond each end of the base, at z 2.5, 5, 7.5 and onward.
        for (int i = 0; i < Row; i++)
        {
            Vector3 pos;
            if (updowndirection)
            {
                pos = (new Vector3(((i + 1) * offset.x), 0, -offset.z) + middlepos);
            }
            else
            {
                pos = (new Vector3(-offset.x, 0, ((i + 1) * offset.z)) + middlepos);
            }

            rot = transform.rotation * Quaternion.Euler(0, 90, 0);
            RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, pos, rot);
            spawnDesk(pos, rot);

            rot = transform.rotation * Quaternion.Euler(0, -90, 0);
            if (updowndirection)
            {
                pos = (new Vector3(((i + 1) * offset.x), 0, (Columen) * offset.z) + middlepos);
            }
            else
            {
                pos = (new Vector3((Columen) * offset.x, 0, ((i + 1) * offset.z)) + middlepos);
            }
            // istGerade is true when the number of seats left after the base is odd, so the last
            // right-arm seat is dropped to keep the total equal to the requested count.
            if (!((i + 1) == Row && istGerade))
            {
                RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, pos, rot);
                spawnDesk(pos, rot);
            }
        }
    }

    private void spawnDesk(Vector3 spawnPos, Quaternion spawnRot)
    {
        // The desk is placed against the seat's own facing, so the offset turns with the seat
        // rotation, unlike the desk offset in the row layout.
        Quaternion rotOffset = spawnRot * Quaternion.Euler(0, 90, 0);
        if (!chairsOnly)
        {
            Vector3 position = rotOffset * chairtableOffset;
            Vector3 extraPos = spawnPos - position;
            RoomScenario.Instance.SpawnPrefab(RoomScenarioID, TischAssetID, extraPos, rotOffset);
        }
    }

    public void DestroyCurrentScenario()
    {
        RoomScenario.Instance.RequestDespawnScenario(this.RoomScenarioID);
    }


    /// <summary>
    /// Clears both sizes; only creatNewScenario sets them again, so it must run before a layout is
    /// built.
    /// </summary>
    public void SetChairsOnly(bool state)
    {
        chairsOnly = state;

        Row = 0;
        Columen = 0;
    }

    public void creatNewScenario(int anzahl)
    {
        if (anzahl % 2 == 0)
            istGerade = true;
        else
            istGerade = false;

        Columen = 1;
        Columen += (anzahl / 6);

        // Flipping on an even Columen makes istGerade equal to "rest is odd", whatever the parity
        // of anzahl.
        if (Columen % 2 == 0)
            istGerade = !istGerade;

        int rest = anzahl - Columen;

        // Row is rest divided by two, rounded up. For anzahl 14, istGerade is true, Columen is 3
        // (odd, so no flip), rest is 11 and Row is 6, and spawning 3 + 6 + 5 seats gives 14.
        Row = (rest / 2) + (rest % 2);
        CreateRoomScenario();
    }
  
   



}
