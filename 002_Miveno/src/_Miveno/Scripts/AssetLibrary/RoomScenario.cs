using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Spawns the chairs and tables of room scenarios for everyone, each tagged with its scenario's
    /// id, and removes a scenario's objects as a group.
    /// </summary>
    public class RoomScenario : MonoBehaviour
    {
        public static RoomScenario Instance;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Spawns asset-library asset assetId at the pose as part of scenario roomScenarioId.
        /// </summary>
        public void SpawnPrefab(int roomScenarioId, int assetId, Vector3 position, Quaternion rotation)
        {
        }

        /// <summary>
        /// Removes the objects spawned for the scenario so far.
        /// </summary>
        public void RequestDespawnScenario(int roomScenarioId)
        {
        }
    }
}
