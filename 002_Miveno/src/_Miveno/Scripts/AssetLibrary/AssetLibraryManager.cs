using System;
using System.Collections.Generic;
using Miveno.Chatbots.Team.Core;
using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Places, moves and removes asset-library objects for everyone, and carries the placement
    /// state the objects read (chair intent for AI avatars, file re-attachment after a move).
    /// </summary>
    public class AssetLibraryManager : MonoBehaviour
    {
        public static AssetLibraryManager Instance;

        [SerializeField] private AssetLibraryData assetLibrary;
        /// <summary>Billboard prefabs, indexed by BillboardSpriteType.</summary>
        [SerializeField] private List<GameObject> billboardSprites = new List<GameObject>();

        public AssetLibraryData AssetLibrary => assetLibrary;

        // Set by an AI avatar under placement that touches a chair; copied onto the placed avatar.
        public bool placeAvatarOnChair;
        public GameObject intendedAvatarChair;

        // While an object with a linked file is moved, its file is kept here and re-attached.
        public bool reattachDbFileFlag;
        public bool isRepositioningDatabaseFile;
        public DatabaseFile repositionObjectDatabaseFile;

        public bool isPlacingPrefab { get; private set; }
        public bool isRepositioningObject { get; private set; }
        /// <summary>True while the object under placement overlaps another.</summary>
        public bool placementBlocked { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>The billboard shown over objects with a linked file of that type; null if none.</summary>
        public GameObject GetBillboardSprite(BillboardSpriteType type)
        {
            int index = (int)type;
            return index < billboardSprites.Count ? billboardSprites[index] : null;
        }

        /// <summary>Spawns asset assetId at the pose for everyone.</summary>
        public void RequestSpawnPrefab(Vector3 position, Quaternion rotation, int assetId)
        {
        }

        /// <summary>Removes a placed object for everyone.</summary>
        public void RequestRemovePrefab(GameObject placedObject)
        {
        }

        /// <summary>Starts moving a placed object.</summary>
        public void HandleRepositionPrefab(AssetLibraryObject placedObject)
        {
        }

        /// <summary>Places a chatbot team's avatars; status gets messages for the user.</summary>
        public void StartTeamPlacement(string teamId, List<ResolvedTeamMember> members, Action<string> status)
        {
        }
    }
}
