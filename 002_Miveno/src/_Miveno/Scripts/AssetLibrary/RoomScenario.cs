using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Spawns the chairs and tables of room scenarios for everyone, each tagged with its scenario's
    /// id, and removes a scenario's objects as a group. The layout builders call it from the client
    /// UI, so both requests go to the server; the server keeps each scenario's objects.
    /// </summary>
    public class RoomScenario : NetworkBehaviour
    {
        public static RoomScenario Instance;

        /// <summary>Server side: the objects spawned so far per scenario id.</summary>
        private readonly Dictionary<int, List<GameObject>> scenarioObjects = new Dictionary<int, List<GameObject>>();

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Spawns asset-library asset assetId at the pose as part of scenario roomScenarioId.
        /// </summary>
        public void SpawnPrefab(int roomScenarioId, int assetId, Vector3 position, Quaternion rotation)
        {
            // The server's own default layout is built while the server starts, before this
            // object is spawned, so a running server spawns at once.
            if (NetworkServer.active)
            {
                ServerSpawnPrefab(roomScenarioId, assetId, position, rotation);
            }
            else
            {
                CmdSpawnPrefab(roomScenarioId, assetId, position, rotation);
            }
        }

        /// <summary>
        /// Removes the objects spawned for the scenario so far; objects spawned after this request
        /// form the scenario's next layout.
        /// </summary>
        public void RequestDespawnScenario(int roomScenarioId)
        {
            if (NetworkServer.active)
            {
                ServerDespawnScenario(roomScenarioId);
            }
            else
            {
                CmdDespawnScenario(roomScenarioId);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdSpawnPrefab(int roomScenarioId, int assetId, Vector3 position, Quaternion rotation)
        {
            ServerSpawnPrefab(roomScenarioId, assetId, position, rotation);
        }

        [Command(requiresAuthority = false)]
        private void CmdDespawnScenario(int roomScenarioId)
        {
            ServerDespawnScenario(roomScenarioId);
        }

        [Server]
        private void ServerSpawnPrefab(int roomScenarioId, int assetId, Vector3 position, Quaternion rotation)
        {
            AssetLibraryObject placed = Instantiate(AssetLibraryManager.Instance.AssetLibrary.Assets[assetId], position, rotation);
            placed.assetID = assetId;
            placed.isPlaced = true;
            NetworkServer.Spawn(placed.gameObject);

            if (!scenarioObjects.TryGetValue(roomScenarioId, out List<GameObject> objects))
            {
                objects = new List<GameObject>();
                scenarioObjects[roomScenarioId] = objects;
            }
            objects.Add(placed.gameObject);
        }

        [Server]
        private void ServerDespawnScenario(int roomScenarioId)
        {
            if (!scenarioObjects.TryGetValue(roomScenarioId, out List<GameObject> objects))
            {
                return;
            }
            scenarioObjects.Remove(roomScenarioId);
            foreach (GameObject placed in objects)
            {
                // One may have been removed on its own already (Delete in the asset library).
                if (placed != null)
                {
                    NetworkServer.Destroy(placed);
                }
            }
        }
    }
}
