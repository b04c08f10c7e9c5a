/*
 * At Start, unless the asset library is placing a prefab, requests the fixed room scenario asset
 * at this object's position raised by rsPrefabHeightOffset.
 */
using _Miveno.Scripts.AssetLibrary;
using UnityEngine;

public class RoomScenarioSpawner : MonoBehaviour
{
    [SerializeField] private GameObject roomScenarioPrefab;

    private const int roomScenarioPrefabAssetID = 38;
    private const float rsPrefabHeightOffset = 1.698089f;

    private void Start()
    {
        if (!AssetLibraryManager.Instance.isPlacingPrefab)
        {
            var position = new Vector3(transform.position.x, transform.position.y + rsPrefabHeightOffset,
                transform.position.z);

            // The quaternion's components are edited directly: x is zeroed, z's value is moved
            // into y, then z is zeroed, leaving w unchanged.
            var rotation = transform.rotation;
            rotation.x = 0;
            rotation.y = rotation.z;
            rotation.z = 0;
            AssetLibraryManager.Instance.RequestSpawnPrefab(position, rotation, roomScenarioPrefabAssetID);
        }
    }
}
