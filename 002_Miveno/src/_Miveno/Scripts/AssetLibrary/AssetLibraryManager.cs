using System;
using System.Collections.Generic;
using Miveno.Chatbots.Team.Core;
using Mirror;
using UnityEngine;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Scene singleton of the asset library: its content, the placement and repositioning state
    /// shared with the placed <see cref="AssetLibraryObject"/>s, and spawning and removing placed
    /// assets for everyone. Placement and spawning are a later job.
    /// </summary>
    public class AssetLibraryManager : NetworkBehaviour
    {
        public static AssetLibraryManager Instance;

        [SerializeField] private AssetLibraryData assetLibrary;
        public AssetLibraryData AssetLibrary => assetLibrary;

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

        private void Awake() { Instance = this; }

        /// <summary>The billboard prefab shown for a database file of this kind.</summary>
        public GameObject GetBillboardSprite(BillboardSpriteType type) => null;

        /// <summary>Picks the placed object up to place it again.</summary>
        public void HandleRepositionPrefab(AssetLibraryObject placed) { }

        /// <summary>Spawns asset <paramref name="assetId"/> for everyone.</summary>
        public void RequestSpawnPrefab(Vector3 position, Quaternion rotation, int assetId) { }

        /// <summary>Removes a placed asset for everyone.</summary>
        public void RequestRemovePrefab(GameObject placed) { }

        /// <summary>Places the resolved avatars of a team; <paramref name="status"/> receives progress texts.</summary>
        public void StartTeamPlacement(string teamId, List<ResolvedTeamMember> members, Action<string> status) { }
    }
}
