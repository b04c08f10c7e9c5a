/*
 * Spawns a grid of chairs, or of desks each with a chair, into one room scenario and replaces
 * whatever that scenario held before. Start resolves the chair and desk prefabs to asset library
 * indices by name. SetChairsOnly picks the mode, and creatNewScenario despawns the old layout and
 * places count items, at most MaxColumen or MaxChairOnlyColumen per row. Every spawn goes through
 * RoomScenario.Instance with the ID given to setRoomScenarioID, which stays 0 until that method is
 * called.
 */
using _Miveno.Scripts.AssetLibrary;
using UnityEngine;

public class StandardRowsRS : MonoBehaviour
{
    private int row;
    private int column;

    private bool chairsOnly;
    private int RoomScenarioID;

    [SerializeField] private int MaxColumen = 5;
   
    [Header("Desk Maximum Dimensions")]
    [SerializeField] private Vector3 deskOffset = new Vector3(0, 0, 0);
    [SerializeField] private Vector3 tablerotationOffset = new Vector3(0, -90, 0);
    [SerializeField] private Vector3 chairtableOffset = new Vector3(1, 0, 0);


    [Header("Chaironly Maximum Dimensions")]
    [SerializeField] private int MaxChairOnlyColumen = 5;
    
    [SerializeField] private Vector3 chairOnlyOffset = new Vector3(0, 0, 0);

    [SerializeField] private GameObject StuhlPrefab;
    [SerializeField] private GameObject TischPrefab;
    private int StuhlAssetID;
    private int TischAssetID;

    private void Start()
    {
        StuhlAssetID = GetAssetIDFromGameObject(StuhlPrefab);
        TischAssetID = GetAssetIDFromGameObject(TischPrefab);
    }

    /// <summary>
    /// A linear search that returns the index of the first library asset whose GameObject name
    /// equals the prefab's name, or -1 when none matches. That index is the asset ID passed to
    /// SpawnPrefab.
    /// </summary>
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



    public void DestroyCurrentScenario()
    {
        RoomScenario.Instance.RequestDespawnScenario(this.RoomScenarioID);       
    }


    /// <summary>
    /// Erstellt eine Raumszenariostruktur in Form von Reihen von Stühlen und Tischen.
    /// </summary>
    /// <param name="count"> Anzahl der Objekte</param>
    private void CreateRoomScenario(int count)
    {
        // Despawning first means each call replaces the scenario's contents instead of adding to
        // them.
        DestroyCurrentScenario();
        row = 0;
        column = 0;
        int restColumn = 0;

        // A helper child of this transform, destroyed once the layout is spawned. Setting its
        // localPosition and reading position turns the chairs-only offsets into world points
        // that follow this object's rotation and scale.
        GameObject Rotationpoint = new GameObject();
        Rotationpoint.transform.SetParent(transform, false);
        Rotationpoint.transform.position = transform.position;
        int actualMaxColumn = chairsOnly ? MaxChairOnlyColumen : MaxColumen;
        
        
        // For count 12 and a maximum of 5, this gives column 5, restColumn 2 and row 3, so the
        // rows hold 5, 5 and 2 items. For count 10 the rest is 0, so the third row spawns nothing.
        if (count > actualMaxColumn)                        //alles ab der 5ten Stelle wird in rows angeordnet
        {
            column = actualMaxColumn;
            restColumn = count % actualMaxColumn;
            row = (count / actualMaxColumn) + 1;  //Anzahl der Stühle in die Reihen aufteilen

        }
        else
        {
            // A count up to the maximum fits in one row, and restColumn then goes unused because
            // with row 1 the shrink check never matches. A count of 0 gives column 0 and spawns
            // nothing.
            column = count;
            restColumn = count % actualMaxColumn == 0 ? actualMaxColumn : count % actualMaxColumn; //reste column wird für die restliche anzahl von stühlen gespeichert 
        }

        if (row == 0)
            row = 1;


        // The value is compared exactly against -90, which is the default. In this branch i steps
        // along x and f along -z, so each row runs along z; the loop below swaps the axes.
        if(tablerotationOffset.y == -90)//Stühle stehen zueineander gedreht , also Norden und Süden
        {
            for (int i = 0; i < row; i++)
            {
                for (int f = 0; f < column; f++)
                {
                    Quaternion chairRotation = transform.rotation;  

                    if (chairsOnly)
                    {
                        // Only this chairs-only path converts offsets through the helper child, so
                        // only it follows the object's rotation and scale. The desk positions add
                        // unrotated world offsets to transform.position.
                        Rotationpoint.transform.localPosition = new Vector3(i * chairOnlyOffset.x, 0, -f * chairOnlyOffset.z);
                        Vector3 spawnpos = Rotationpoint.transform.position;
                        RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, spawnpos, chairRotation);

                    }
                    else
                    {
                        Vector3 pos = new Vector3(i * deskOffset.x, 0, -f * deskOffset.z) + transform.position;
                        Quaternion rotOffset = transform.rotation * Quaternion.Euler(tablerotationOffset);
                        RoomScenario.Instance.SpawnPrefab(RoomScenarioID, TischAssetID, pos, rotOffset);
                        // Rotating (1,0,0) by -90 degrees about y gives (0,0,1), so with the
                        // default chairtableOffset each chair sits one unit toward -z from its
                        // desk, in world axes.
                        Vector3 chairOffset = Quaternion.Euler(0, -90, 0) * chairtableOffset;
                        Vector3 chairPos = pos - chairOffset;
                        RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, chairPos, chairRotation);

                    }       


                }
                // This check matches at the end of the second-to-last row, so only the last row
                // shrinks to restColumn.
                if (i + 2 == row)
                    column = restColumn;
            }            
            Destroy(Rotationpoint);
            return;
        }

      

        for (int i = 0; i < row; i++)
        {
            for (int f = 0; f < column; f++)
            {
                Quaternion chairRotation = transform.rotation ;  
                if (chairsOnly)
                {
                    Vector3 pos = new Vector3(f * chairOnlyOffset.x, 0, -i * chairOnlyOffset.z) + transform.position;                    
                    RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, pos, chairRotation);
                }
                else
                {
                    Vector3 pos = new Vector3(f * deskOffset.x, 0, -i * deskOffset.z) + transform.position;
                    Quaternion rotOffset = transform.rotation * Quaternion.Euler(tablerotationOffset);
                    RoomScenario.Instance.SpawnPrefab(RoomScenarioID, TischAssetID, pos, rotOffset);
                    Vector3 chairOffset = Quaternion.Euler(0, -90, 0) * chairtableOffset;
                    Vector3 chairPos = pos - chairOffset;                    
                    RoomScenario.Instance.SpawnPrefab(RoomScenarioID, StuhlAssetID, chairPos, chairRotation);

                }

                    

            }

            if (i + 2 == row)                   //Letzte Reihe wird auf die restanzahl von stühlen verkleinert
                column = restColumn;


        }
        Destroy(Rotationpoint);
    }
   

   

    /// <summary>
    /// Row and column are reset here, but CreateRoomScenario recomputes them, so the new mode takes
    /// effect on the next creatNewScenario call.
    /// </summary>
    public void SetChairsOnly(bool state)
    {
        chairsOnly = state;

        row = 0;
        column = 0;
    }

    public void creatNewScenario(int count)
    {
        CreateRoomScenario(count);
    }
}
