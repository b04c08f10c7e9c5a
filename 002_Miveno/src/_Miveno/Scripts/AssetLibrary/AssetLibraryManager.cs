using System;
using System.Collections.Generic;
using Miveno.Chatbots.Team.Core;
using _Miveno.Scripts.UI;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Scene singleton of the asset library: its content, the placement and repositioning state
    /// shared with the placed <see cref="AssetLibraryObject"/>s, and spawning and removing placed
    /// assets for everyone. A card click (SpawnPlacementTestPrefab) makes a local test object that
    /// follows the hovered point; a left click places the asset there for everyone, Escape or
    /// another card cancels it.
    /// </summary>
    public class AssetLibraryManager : NetworkBehaviour
    {
        public static AssetLibraryManager Instance;

        [SerializeField] private AssetLibraryData assetLibrary;
        public AssetLibraryData AssetLibrary => assetLibrary;

        [Tooltip("Billboard prefab per file kind, indexed by BillboardSpriteType.")]
        [SerializeField] private GameObject[] billboardSprites;
        [Tooltip("Layers the test object can stand on (the floor).")]
        [SerializeField] private LayerMask placementLayerMask;
        [SerializeField] private float placementDistance = 500f;

        [Header("Placement")]
        public bool isPlacingPrefab;
        public bool isRepositioningObject;
        /// <summary>The test object overlaps something, so it cannot be placed.</summary>
        public bool placementBlocked;
        /// <summary>An avatar being placed sits down on <see cref="intendedAvatarChair"/>.</summary>
        public bool placeAvatarOnChair;
        public GameObject intendedAvatarChair;

        [Header("Database file of a repositioned object")]
        public bool isRepositioningDatabaseFile;
        public bool reattachDbFileFlag;
        public DatabaseFile repositionObjectDatabaseFile;

        private AssetLibraryObject testObject;
        private int testAssetId;
        /// <summary>The team being placed (null when none), its members still to place and the status
        /// receiver of <see cref="StartTeamPlacement"/>.</summary>
        private string placingTeamId;
        private ResolvedTeamMember placingMember;
        private readonly Queue<ResolvedTeamMember> teamMembersToPlace = new Queue<ResolvedTeamMember>();
        private int teamSize;
        private Action<string> teamStatus;
        private GameObject repositionedObject;

        private void Awake()
        {
            Instance = this;
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.SpawnPlacementTestPrefab, OnSpawnPlacementTestPrefab);
        }

        private void OnSpawnPlacementTestPrefab(object prefab)
        {
            GameObject go = prefab as GameObject;
            int assetId = assetLibrary.Assets.FindIndex(a => a != null && a.gameObject == go);
            CancelPlacement();
            StartPlacement(assetId, go.transform.position, go.transform.rotation);
        }

        private void StartPlacement(int assetId, Vector3 position, Quaternion rotation)
        {
            testAssetId = assetId;
            testObject = Instantiate(assetLibrary.Assets[assetId], position, rotation);
            testObject.SetAsTestSpawnObject(true);
            isPlacingPrefab = true;
        }

        /// <summary>Drops the test object and ends placing.</summary>
        private void EndPlacement()
        {
            if (testObject != null)
            {
                Destroy(testObject.gameObject);
            }
            testObject = null;
            repositionedObject = null;
            isPlacingPrefab = isRepositioningObject = placementBlocked = false;
        }

        /// <summary>Ends placing without placing: a repositioned object stays where it was, with its file,
        /// and no avatar placed later sits on the chair the test object stood at.</summary>
        private void CancelPlacement()
        {
            EndPlacement();
            if (placingTeamId != null)
            {
                teamStatus?.Invoke("Team-Platzierung abgebrochen.");
                placingTeamId = null;
            }
            isRepositioningDatabaseFile = reattachDbFileFlag = placeAvatarOnChair = false;
            repositionObjectDatabaseFile = null;
            intendedAvatarChair = null;
            AssetLibraryUIManager.Instance.ResetSitTooltip();
        }

        private void Update()
        {
            if (!isPlacingPrefab)
            {
                return;
            }
            if (testObject == null || Input.GetKeyDown(KeyCode.Escape) || GameStateManager.Instance.CurrentState != GameState.BuildMode)
            {
                CancelPlacement();
                return;
            }

            placementBlocked = testObject.collidingObjects.Count > 0;
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            if (Camera.main != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit,
                    placementDistance, placementLayerMask))
            {
                testObject.transform.position = hit.point;
            }

            if (Input.GetMouseButtonDown(0) && !placementBlocked)
            {
                PlaceTestObject();
            }
        }

        private void PlaceTestObject()
        {
            RequestSpawnPrefab(testObject.transform.position, testObject.transform.rotation, testAssetId);
            if (repositionedObject != null)
            {
                RequestRemovePrefab(repositionedObject);
            }
            // The object placed again takes its file back when it is next hovered (AssetLibraryObject).
            reattachDbFileFlag = isRepositioningDatabaseFile;
            EndPlacement();
            if (placingTeamId != null)
            {
                PlaceNextTeamMember();
            }
        }

        /// <summary>The billboard prefab shown for a database file of this kind.</summary>
        public GameObject GetBillboardSprite(BillboardSpriteType type)
        {
            return billboardSprites != null && (int)type < billboardSprites.Length ? billboardSprites[(int)type] : null;
        }

        /// <summary>Picks the placed object up: a test object of its asset follows the mouse, and the
        /// object is removed once the test object is placed.</summary>
        public void HandleRepositionPrefab(AssetLibraryObject placed)
        {
            CancelPlacement();
            isRepositioningObject = true;
            repositionedObject = placed.gameObject;
            if (placed.IsDatabaseFileObject())
            {
                isRepositioningDatabaseFile = true;
                repositionObjectDatabaseFile = placed.GetDatabaseFile();
            }
            StartPlacement(placed.assetID, placed.transform.position, placed.transform.rotation);
        }

        /// <summary>Spawns asset <paramref name="assetId"/> for everyone, placed by the local user; an
        /// avatar whose test object stood at a chair sits down on it.</summary>
        public void RequestSpawnPrefab(Vector3 position, Quaternion rotation, int assetId)
        {
            CmdSpawnPrefab(position, rotation, assetId, MainManager.Instance.UserProfileSettings.username,
                placeAvatarOnChair ? intendedAvatarChair : null, placingTeamId, placingTeamId != null ? placingMember.CharacterId : null);
        }

        /// <summary>Spawns the asset; a team member is bound to its team and character.</summary>
        [Command(requiresAuthority = false)]
        private void CmdSpawnPrefab(Vector3 position, Quaternion rotation, int assetId, string spawner, GameObject chair,
            string teamId, string characterId)
        {
            AssetLibraryObject placed = Instantiate(assetLibrary.Assets[assetId], position, rotation);
            placed.AssignSpawnerUsername(spawner);
            placed.assetID = assetId;
            placed.isPlaced = true;
            placed.placeAvatarOnChair = chair != null;
            placed.chair = chair;
            if (teamId != null)
            {
                placed.ServerBindToTeam(teamId, characterId ?? "");
            }
            NetworkServer.Spawn(placed.gameObject);
        }

        /// <summary>Removes a placed asset for everyone.</summary>
        public void RequestRemovePrefab(GameObject placed)
        {
            CmdRemovePrefab(placed);
        }

        [Command(requiresAuthority = false)]
        private void CmdRemovePrefab(GameObject placed)
        {
            if (placed != null)
            {
                NetworkServer.Destroy(placed);
            }
        }

        /// <summary>
        /// Places the resolved avatars of a team one after another, in roster order, as a card's asset is
        /// placed; each is bound to the team and its member's character. <paramref name="status"/>
        /// receives progress texts.
        /// </summary>
        public void StartTeamPlacement(string teamId, List<ResolvedTeamMember> members, Action<string> status)
        {
            CancelPlacement();
            teamMembersToPlace.Clear();
            members.ForEach(teamMembersToPlace.Enqueue);
            teamSize = members.Count;
            teamStatus = status;
            placingTeamId = teamId;
            PlaceNextTeamMember();
        }

        private void PlaceNextTeamMember()
        {
            if (teamMembersToPlace.Count == 0)
            {
                placingTeamId = null;
                teamStatus?.Invoke("Team platziert: " + teamSize + " Mitglieder.");
                return;
            }
            placingMember = teamMembersToPlace.Dequeue();
            teamStatus?.Invoke("Platziere Mitglied " + (teamSize - teamMembersToPlace.Count) + " von " + teamSize + " (" + placingMember.CharacterId + "): klicke in den Raum.");
            StartPlacement(placingMember.AssetIndex, Vector3.zero, Quaternion.identity);
        }
    }
}
