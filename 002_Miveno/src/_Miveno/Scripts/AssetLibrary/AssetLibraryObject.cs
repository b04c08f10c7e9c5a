/*
 * Runs each asset-library object in the networked scene: it holds the synced owner, placement,
 * database-file and team/character state, and reacts to the pointer through the raycaster's hit
 * event. Every enabled instance receives every hit and uses IsMyID to decide whether it is the
 * target or should only clear its own outline. The current game state picks one path: coloring
 * selection, build-mode editing (file links, repositioning, removal, editing), or normal-mode file
 * opening and starting an AI conversation. Client actions that change shared state go through
 * Mirror commands, which recheck the caller's rights on the server and set SyncVars. The
 * databaseFileId hook then rebuilds the file billboard and hover text on each instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Mirror;
using System;
using System.Linq;
using TMPro;
using _Miveno.Scripts.UI;
using Miveno.Chatbots;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Networked component that sits on every spawned library prefab. The ownership checks
    /// throughout compare the local profile with spawnerUsername. Admins and professors pass every
    /// check.
    /// </summary>
    public class AssetLibraryObject : NetworkBehaviour
    {
        // Synced name of the user who spawned the object
        [HideInInspector] [SyncVar] public string spawnerUsername;
        // Synced an object as placed
        [HideInInspector] [SyncVar] public bool isPlaced;
        /// <summary>
        /// Unity instance id of this GameObject. It is the identity used for hit comparisons in
        /// IsMyID, the key in collidingObjects and the key in the coloring selection.
        /// </summary>
        protected int myInstanceID;
        // Synced ID given to the object by the database
        [HideInInspector] [SyncVar] public int assetID;

        // The Category the objects belongs to
        [SerializeField] public AssetLibraryCategory assetLibraryCategory;
        // Name of the Asset
        [SerializeField] private string displayName;
        /// <summary>
        /// Also passed with DisplayTitle to the conversation mode picker in
        /// StartConversationInteraction.
        /// </summary>
        [Tooltip("Short description shown under the name on the Charaktere card (single avatars only).")]
        [TextArea]
        [SerializeField] private string description = "";
        // This bool is set to true if this object is an AiCharacter
        [Header("Ai Character Studio")]
        [SerializeField] private bool isAiCharacter;
        // The Agent api id for the AiCharacter
        [SerializeField] private string characterId = "";
        /// <summary>
        /// This flag is only exposed through IsTeamAvatar. Team routing in IsTeamMember and the
        /// conversation paths uses GetTeamId instead, so an avatar counts as a team member whenever
        /// it has a team id, whatever this flag says.
        /// </summary>
        [Tooltip("Team avatars are hidden from the Charaktere list (reachable only via a preset team under Teams), but stay in the library so the Teams tab can spawn them by character_id.")]
        [SerializeField] private bool isTeamAvatar;
        // Designer-preset team link. When the exact Team Creator team preset is in the library, each member
        // avatar carries its team_id here so it arrives already linked (no admin binding needed). Empty on
        // normal library entries — those get bound at runtime by an admin during placement.
        [Tooltip("Baked team id for designer-preset teams; otherwise set at runtime by an admin during placement.")]
        [SerializeField] private string teamId = "";
        // Session ID will be generated at runtime for conversation persistence
        [Tooltip("Session ID will be generated at runtime for conversation persistence")]
        public bool IsInActiveConversation;
        // Synced The team this member belongs to; empty string = not part of a team. Admin-editable at any time.
        [SyncVar] private string syncTeamId = "";
        // Synced The character identity for this avatar. Empty string = no character_id set.
        [SyncVar] private string syncCharacterId = "";

        /// <summary>
        /// isEditable gates HandleEditableObjects, and editID is passed unchanged to the editing
        /// menu coordinator when E is pressed.
        /// </summary>
        [Header("Editable Object")]
        // Is this library object editable in any way?
        [SerializeField] private bool isEditable;
        // The id for the editing class for this object
        [SerializeField] private EditableObjectID editID;

        /// <summary>
        /// Checked first in HandleObjectOutliningColoringSelection and HandleAddObjToColoringList,
        /// so such an object never gets a coloring outline or selection.
        /// </summary>
        [Header("Object Coloring")] 
        // If this is true, coloring is disabled for this object. Important for assets like text or database files.
        [SerializeField] private bool isNotColorable;

        /// <summary>
        /// Read by HandleAddSelectedDatabaseFile, which returns before showing any tooltip or
        /// sending the attach command when this is false.
        /// </summary>
        [Header("Database Files")] 
        // Can this object be assigned a database file?
        [SerializeField] private bool allowDbFileAttachment = true;

        /// <summary>
        /// Set by OnDatabaseFileIdChanged together with databaseFile. It selects the normal-mode
        /// file-click path in HandleOnObjectHit and the tooltip wording in the attach and delete
        /// handlers.
        /// </summary>
        [SyncVar] private bool isDatabaseFileObject;
        // Synced id checked on creation to see if a db file is assigned to this object
        [SyncVar(hook = nameof(OnDatabaseFileIdChanged))] 
        private int databaseFileId = -1;
        /// <summary>
        /// Resolved from databaseFileId inside the hook on each instance. After a failed lookup it
        /// keeps whatever the lookup returned, so readers check IsValidDatabaseFile before using
        /// it.
        /// </summary>
        [NonSerialized][SerializeField] private DatabaseFile databaseFile;

        /// <summary>
        /// Child text object built by CreateDatabaseFileNameText. It is destroyed and replaced on
        /// every rebuild and destroyed when the id becomes -1.
        /// </summary>
        private DatabaseFileNameHoverText hoverText;
        
        // All necesary variables for the function
        private GameObject billboardMesh;
        /// <summary>
        /// Local height added above the collider height for the billboard. For example, a collider
        /// 2.0 units tall gives a local position of (0, 2.3, 0).
        /// </summary>
        private float billboardPositionOffset = 0.3f;
        /// <summary>
        /// Guard that stops later hit events from starting HandleDbFileReattachment again while its
        /// 500 ms delay is still pending.
        /// </summary>
        private bool dbFileReattachmentInProgress;

        /// <summary>
        /// Toggled by clicks in HandleAddObjToColoringList, and mirrored in the coloring selection
        /// manager under myInstanceID.
        /// </summary>
        private bool isSelectedForColoring;
        /// <summary>
        /// Marks that the current Outline components came from a coloring-menu hover. Later hovers
        /// then enable or disable those components instead of adding new ones.
        /// </summary>
        private bool hasOutlineForColoringSelection;

        // All necessary variables for the outline function
        protected Color outlineColor = Color.yellow;
        /// <summary>
        /// Used instead of outlineColor while the manager reports placementBlocked.
        /// </summary>
        protected Color cantBePlacedColor = Color.red;
        /// <summary>
        /// Width applied to every Outline component added by AddOutlineToChildren.
        /// </summary>
        protected float outlineWidth = 3f;
        /// <summary>
        /// Every Outline component added by AddOutlineToChildren. UpdateOutlineColorInChildren
        /// recolors them and RemoveOutlineFromChildren destroys them.
        /// </summary>
        private List<Outline> outlines = new List<Outline>();
        /// <summary>
        /// Tracks whether this object currently shows its outline. It prevents AddOutlineToChildren
        /// from stacking a second set of components on repeated hover hits.
        /// </summary>
        protected bool isOutlined;
        /// <summary>
        /// Not assigned in this class. It keeps its default value unless a subclass sets it.
        /// </summary>
        protected Outline.Mode outlineMode;
        
        // colliding objects
        public Dictionary<int, AssetLibraryObject> collidingObjects = new Dictionary<int, AssetLibraryObject>();
        
        // test object logic
        private bool isTestSpawnObject;
        /// <summary>
        /// Rigidbody used for the placement preview, either the one already on the object or one
        /// added for it. SetAsTestSpawnObject(false) destroys whichever it is.
        /// </summary>
        private Rigidbody testRigidbody;
        
        
        /// <summary>
        /// Start seats the avatar only when both isAiCharacter and canSit are true.
        /// </summary>
        [Header("Sit On Chair logic")] 
        [SerializeField] private bool canSit;
        /// <summary>
        /// Only exposed through the SitOnStart property; nothing in this class reads it.
        /// </summary>
        [SerializeField] private bool sitOnStart;
        /// <summary>
        /// Extra height for child-size avatars on a chair. For example, a seat point at y 0.50
        /// becomes y 0.64.
        /// </summary>
        private Vector3 avatorOnChairOffset = new Vector3(0f, 0.14f, 0f);
        /// <summary>
        /// Set from outside before Start. Start seats the avatar if this flag is true or chair is
        /// set, and PlaceAvatarOnChair reads chair.transform, so chair has to be assigned whenever
        /// the flag is.
        /// </summary>
        [HideInInspector] public bool placeAvatarOnChair;
        [HideInInspector] public GameObject chair;

        /// <summary>
        /// May be empty. DisplayTitle falls back to the prefab name in that case.
        /// </summary>
        public string DisplayName { get => displayName; }
        // Whether this avatar belongs to a team roster (hidden from the Charaktere card list).
        public bool IsTeamAvatar { get => isTeamAvatar; }
        // Short description shown under the name on the Charaktere card (single avatars only).
        public string Description { get => description; }
        public bool SitOnStart { get => sitOnStart; }

        // Awake
        void Awake()
        {
            // Cached in Awake so the id exists before OnEnable subscribes to hits and before other
            // objects' collision handlers read it.
            myInstanceID = gameObject.GetInstanceID();
        }

        // Start
        private void Start()
        {
            // Starts with any file billboard and hover text hidden. They only become visible
            // through ShowNameAndType or an outline hover.
            hoverTextAndBillboardVisible(false);
            if (isAiCharacter && canSit)
            {
                if (placeAvatarOnChair || chair != null)
                {
                    PlaceAvatarOnChair();
                
                    // Clears the manager's shared chair intent after seating so the next avatar
                    // placed does not reuse this chair.
                    AssetLibraryManager.Instance.placeAvatarOnChair = false;
                    AssetLibraryManager.Instance.intendedAvatarChair = null;
                }
            }
        }

        // Subscribes to the raycaster's object hits
        private void OnEnable()
        {
            // Subscribing in OnEnable and removing in OnDisable means only enabled instances
            // react. Each enabled instance gets every hit, not only hits on itself.
            AssetLibraryRaycaster.OnObjectHit += HandleOnObjectHit;
        }
        
        // Unsubscribes from the raycaster's object hits
        private void OnDisable()
        {
            AssetLibraryRaycaster.OnObjectHit -= HandleOnObjectHit;
        }

        // Observer for handling databaseFile logic related to the library object. 
        // Release or other end states is -1, no id from the db API is -2
        private void OnDatabaseFileIdChanged(int oldId, int newId)
        {
            Debug.Log($"[HOOK] OnDatabaseFileIdChanged: old={oldId}, new={newId}, isServer={isServer}, isClient={isClient}");
            // -1 is the cleared state: the file reference, flag, billboard and hover text are all
            // dropped. Destroy is safe to call with a null billboard.
            if (newId == -1)
            {
                databaseFile = null;
                isDatabaseFileObject = false;
                Destroy(billboardMesh);
                billboardMesh = null;
                if (hoverText != null)
                {
                    Destroy(hoverText.gameObject);
                }
                hoverText = null;
            } else if (newId == -2)
            {
                // -2 takes the file currently selected in the list UI instead of looking it up by
                // id.
                databaseFile = DatabaseFileListUI.Instance.GetActiveDbFile();
                isDatabaseFileObject = true;
                ShowNameAndType();
            } else
            {
                // Any other value is a media id looked up through the access manager. For example,
                // id 42 resolves to a file, passes the validity check and gets a billboard. An
                // invalid lookup only logs and leaves isDatabaseFileObject as it was.
                databaseFile = DatabaseFileAccessManager.Instance.GetDatabaseFileById(newId);
                if (databaseFile != null && databaseFile.IsValidDatabaseFile())
                {
                    Debug.Log($"Database file is valid: {databaseFile.GetFileName()}");
                    isDatabaseFileObject = true; 
                    ShowNameAndType();
                } else
                {
                    Debug.LogError("Error: Invalid Database File Id");
                }
            }
        }

        private void ShowNameAndType()
        {
            // Order matters: CreateDatabaseFileNameText stops with an error when billboardMesh is
            // null, and it hands the billboard to SetupHoverText.
            CreateBillboardMesh();
            CreateDatabaseFileNameText();
            hoverTextAndBillboardVisible(true);
        }
        /// <summary>
        /// Switches both the hover-text component and its GameObject, plus the billboard. Either
        /// part may be null.
        /// </summary>
        private void hoverTextAndBillboardVisible(bool state)
        {
            if (hoverText != null)
            {
                hoverText.enabled = state;
                hoverText.gameObject.SetActive(state);
            }
            
            if (billboardMesh != null)
            {
                billboardMesh.SetActive(state);
            }
        }

        private void CreateDatabaseFileNameText()
        {
            // Needs a valid file and an existing billboard. Otherwise it returns before creating
            // anything.
            if (databaseFile == null || !databaseFile.IsValidDatabaseFile() || billboardMesh == null)
            {
                Debug.LogError("Database file or billboardMesh is not valid or null.");
                return;
            }

            // Replaces an earlier hover text so repeated hook calls do not leave duplicates.
            if (hoverText != null)
            {
                Destroy(hoverText.gameObject);
            }

            GameObject textObject = new GameObject("DbFileNameText");
            // Passing false keeps the new child at local zero under this object.
            textObject.transform.SetParent(this.transform, false);

            // Add the DatabaseFileNameHoverText component
            hoverText = textObject.AddComponent<DatabaseFileNameHoverText>();
            hoverText.SetupHoverText(databaseFile.GetFileName(), billboardMesh);

            // Set hover text visibility to false initially
            hoverText.enabled = false;
            // Created hidden. ShowNameAndType shows it right after creation, and
            // AddOutlineToChildren or RemoveOutlineFromChildren switch it later.
            hoverText.gameObject.SetActive(false);
        }

        private void CreateBillboardMesh()
        {
            // Removes the previous billboard so a new file assignment replaces it.
            if (billboardMesh != null)
            {
                Destroy(billboardMesh);
            }

            // The prefab comes from the manager, chosen by the file's billboard sprite type, and
            // is parented to this object.
            billboardMesh = Instantiate(AssetLibraryManager.Instance.GetBillboardSprite(databaseFile.GetBillboardSpriteType()), this.transform);
            // If this returns early, billboardMesh stays null, so CreateDatabaseFileNameText then
            // stops with its own error.
            if (billboardMesh == null)
            {
                Debug.LogError("Billboard mesh is null. Please check the AssetLibraryManager for the correct billboard sprite.");
                return;
            }
            // Positioned above the object and left inactive; ShowNameAndType makes it visible.
            billboardMesh.transform.localPosition = CalculateBillboardPosition();
            billboardMesh.SetActive(false);
        }
        
        /// <summary>
        /// Uses the collider's world-space height as a local offset above the pivot. For example, a
        /// collider 1.8 tall gives (0, 2.1, 0); with no collider the result is (0, 0.3, 0).
        /// </summary>
        private Vector3 CalculateBillboardPosition() {
            Collider objectCollider = GetComponent<Collider>();
            if (objectCollider != null)
            {
                float topY = objectCollider.bounds.size.y; // Top of the collider
                return new Vector3(0, topY + billboardPositionOffset, 0);
            }
            // If we don't have a collider, we just use the given coordinates 
            return new Vector3(0, billboardPositionOffset, 0);
        }

        /// <summary>
        /// Every owner check in this class compares against this value. It is also shown in the
        /// object tooltip during removal.
        /// </summary>
        public void AssignSpawnerUsername(string username)
        {
            spawnerUsername = username;
        }

        // Syncs the status as test object, replaces boxCollider with rigidbody, restricts position and rotation in all directions and disables gravity for preview
        public void SetAsTestSpawnObject(bool state)
        {
            // A Rigidbody is needed for OnCollisionEnter and OnCollisionExit to fire. Gravity off
            // and all constraints frozen keep the preview from moving or falling.
            if (state == true)
            {
                // Create component to handle placement of test spawn objects except when object is already added
                isTestSpawnObject = true;
                Rigidbody existingRb = gameObject.GetComponent<Rigidbody>();
                testRigidbody = existingRb != null ? existingRb : gameObject.AddComponent<Rigidbody>();
                testRigidbody.useGravity = false;
                testRigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
            }
            else
            {
                // Destroys the preview Rigidbody. isTestSpawnObject is not reset here.
                if (testRigidbody != null)
                {
                    Destroy(testRigidbody);
                }
            }
        }
        
        // Logic for handling enter collisions with the test spawn objects
        private void OnCollisionEnter(Collision collision)
        {
            // Only the placement preview records collisions.
            if (!isTestSpawnObject)
            {
                return;
            }
            
            // Only objects on the AssetLibraryPrefab layer count as blocking neighbours.
            if (!(collision.gameObject.layer == LayerMask.NameToLayer("AssetLibraryPrefab")))
            {
                return;
            }
            
            AssetLibraryObject colObject = collision.gameObject.GetComponent<AssetLibraryObject>();
            // Keyed by the other object's instance id, and removed again in OnCollisionExit under
            // the same key. The public map lets other code see what the preview currently
            // overlaps.
            collidingObjects.Add(colObject.myInstanceID, colObject);
        }

        // Logic for handling exit collisions with the test spawn objects
        private void OnCollisionExit(Collision other)
        {
            if (!isTestSpawnObject)
            {
                return;
            }
            // Exit does not check the layer. Anything that is not a library object, or was never
            // recorded, is ignored.
            AssetLibraryObject otherObject = other.gameObject.GetComponent<AssetLibraryObject>();
            if (otherObject == null)
            {
                return;
            }
            
            if (!collidingObjects.ContainsKey(otherObject.myInstanceID))
            {
                return;
            }
            collidingObjects.Remove(otherObject.myInstanceID);
        }

        
        // Sat on chair logic 
        
        // Keeps track of the chair object that the avatar is colliding with
        
        private void OnTriggerEnter(Collider other)
        {
            // Chair triggers write to the manager's shared fields, so the chair entered most
            // recently is the one used when the avatar is placed.
            if (isAiCharacter && other.gameObject.CompareTag("Chair"))
            {
                Debug.Log("Triggering Chair");
                AssetLibraryManager.Instance.placeAvatarOnChair = true;
                AssetLibraryManager.Instance.intendedAvatarChair = other.gameObject; 
                AssetLibraryUIManager.Instance.sitTooltip.ToggleTooltip(true);
                AssetLibraryUIManager.Instance.sitTooltip.UpdateTooltipValue("Avatar wird sich hinsetzen.");
                //Other script sets it back to false, when not in chair collider anymore
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Leaving the chair trigger clears the shared intent and the sit tooltip.
            if (isAiCharacter && other.gameObject.CompareTag("Chair"))
            {
                Debug.Log("Left Chair Trigger");
                AssetLibraryManager.Instance.placeAvatarOnChair = false;
                AssetLibraryManager.Instance.intendedAvatarChair = null;
                AssetLibraryUIManager.Instance.ResetSitTooltip();
            }
        }
        

        // Places avatar at the position of the gameObject child called "SitPosition" and if this object is a "ChildSizeAvatar" places avatar a little higher
        private void PlaceAvatarOnChair()
        {
            // The chair needs a child named SitPosition. Without it, the avatar's own seating
            // fields are cleared and it stays where it is.
            Transform sitPos = chair.transform.Find("SitPosition");
            if (sitPos == null)
            {
                Debug.Log($"AssetLibraryObject {name}: Could not find SitPosition childObject of {chair.name}. Avatar cannot be made to sit.");
                placeAvatarOnChair = false;
                chair = null;
                return;
            }
            Vector3 sitPosition = sitPos.position;
            AvatarConfiguration avatarConfigComponent = gameObject.GetComponent<AvatarConfiguration>();
            // Child-size avatars get avatorOnChairOffset added to the seat point.
            if(avatarConfigComponent != null) {
        if (avatarConfigComponent.childSizeAvatar) {
                	sitPosition+=avatorOnChairOffset;
                    }
        }
            // Adopts both the position and the rotation of the seat point.
            this.transform.SetPositionAndRotation(sitPosition, sitPos.rotation);
            // The animator is read through the TestAvatarController component on this object.
            Animator animator = this.gameObject.GetComponent<TestAvatarController>().GetAnimator();
            if (animator == null)
            {
                Debug.Log($"AssetLibraryObject {name}: Could not find Animator of this gameObject. Avatar cannot be made to sit.");
                placeAvatarOnChair = false;
                chair = null;
                return;
            }
            // Any exception from the trigger is only logged as a warning, so seating still
            // finishes with the tooltip reset.
            try{
                animator.SetTrigger("sit_trigger");
            }catch(Exception e) {
                Debug.LogWarning("Animation failed with message: " + e);
            }
            // Clears the sit tooltip that OnTriggerEnter showed while the avatar was dragged over
            // the chair.
            AssetLibraryUIManager.Instance.ResetSitTooltip();

        }

        
        /// <summary>
        /// Global temporary event-based raycaster which takes care of 
        /// selecting or "hitting" library objects.
        /// Mouse input and raycasting is done on client side and the
        /// ids are written to the server. THIS METHOD RUNS on the CLIENT.
        /// This method no longer does mouse input or any raycasting, because
        /// it is only called when the pointer is actually inside the 3d world.
        /// Events between 3D objects are handled here
        /// THIS CODE RUNS ON THE CLIENT TRIGGERED BY A CLIENT.
        /// This bloated method handles the high amount of inputs between AssetLibrary objects by using an
        /// event-based raycaster. There are so many independent inputs which are possible in different states
        /// that it would blow apart if it was not handled here.
        /// </summary>
        /// <param name="hitObject">Object on the scene as GameObject</param>
        private void HandleOnObjectHit(GameObject hitObject)
        {


            // Runs first in every state, so tooltips clear as soon as the pointer rests on
            // something that is not a library object.
            ResetTooltipsWhenNotOverObject(hitObject);

            // if the colorWindow is open, do these things first and return
            if (GameStateManager.Instance.CurrentState == GameState.ColoringMenu)
            {
                // In the coloring menu, only the selection handlers run, and only while selection
                // mode is active. Every other path is skipped.
                if (ColoringObjSelectionManager.Instance.GetSelectionModeActive())
                {
                    UserProfileSettings uProfile = MainManager.Instance.UserProfileSettings;

                    // Non-owners who are neither admin nor professor get no coloring outline or
                    // selection on this object.
                    if (spawnerUsername != uProfile.username && uProfile.role != "ROLE_ADMIN" &&
                        uProfile.role != "ROLE_PROFESSOR") return;
                    HandleObjectOutliningColoringSelection(hitObject);
                    HandleAddObjToColoringList(hitObject);
                    return;
                }

                // With the coloring menu open but selection mode off, hits do nothing.
                return;
            }

            // This is the hit object's component, which is not necessarily this one. It is only
            // used to test whether the hit is a library object at all.
            AssetLibraryObject hitObjRef = hitObject.GetComponent<AssetLibraryObject>();

            //what functions are performed, if the GameObject is not an AssetLibraryObject
            if (!hitObjRef)
            {
                // The hit is not a library object, so IsMyID fails in HandleObjectOutlining and
                // that call only removes this object's outline.
                HandleObjectOutlining(hitObject);
                return;
            }

            // What functions are performed, if mouseover an AssetLibraryObject while in BuildMode
            if (GameStateManager.Instance.CurrentState == GameState.BuildMode)
            {
                // only use some of these functions, if the object is my object
                if (IsMyID(hitObject) && !AssetLibraryManager.Instance.isRepositioningObject)
                {
                    // These functions are for handling database files
                    if (DatabaseFileListUI.Instance.IsDbFileSelected())
                    {
                        // File attach and delete only run when this object is hit and no
                        // repositioning is in progress.
                        HandleAddSelectedDatabaseFile(hitObject);
                    }

                    if (DatabaseFileListUI.Instance.IsDeleteFileAssignmentActive())
                    {
                        HandleDeleteFileAssignment(hitObject);
                    }

                }

                // Repositioning, editing, tooltips, outlining and removal do their own IsMyID and
                // permission checks. They run for every hit and act only on the target.
                HandleObjectRepositioning(hitObject);

                // The reattachment runs once per repositioning. The guard blocks restarts during
                // its delay, and the handler clears the manager flag when it finishes.
                if (AssetLibraryManager.Instance.reattachDbFileFlag && !dbFileReattachmentInProgress)
                {
                    HandleDbFileReattachment(hitObject);
                }

                HandleEditableObjects(hitObject);
                HandleInstructionTooltip(hitObject);

                HandleObjectOutlining(hitObject);
                HandleObjectRemoval(hitObject);
                return;
            }

            // what happens, if the mouse is over an asset library object in "Normal" mode
            if (GameStateManager.Instance.CurrentState == GameState.Normal)
            {
                // A file object in normal mode only opens its file. The return also keeps an AI
                // character with a file from starting a conversation.
                if (isDatabaseFileObject)
                {
                    HandleObjectOutlining(hitObject);
                    HandleDatabaseFileObjectClicked(hitObject);
                    return;
                }

                // Whene mouse is over an AI character in Normal mode, while they are the only active panel
                if (isAiCharacter)
                {
                    // The conversation start and chat hint are skipped while the avatar menu or
                    // animations panel is open.
                    bool isMenuActive = AvatarMenuOptionsUI.Instance != null && AvatarMenuOptionsUI.Instance.Active;
                    bool isAnimationsActive = AvatarAnimationsUI.Instance != null && AvatarAnimationsUI.Instance.Active;

                    
                    if (!isMenuActive && !isAnimationsActive)
                    {
                        HandleObjectOutlining(hitObject);
                        HandleAiAvatarInteraction(hitObject);
                        
                        // Only the hovered character shows the shared hint badge.
                        if (IsMyID(hitObject))
                        {
                            ShowChatHint();
                        }
                    }
                }
            }
        }

        // Opens the conversation mode picker when this AI character is clicked
        private void HandleAiAvatarInteraction(GameObject hitObject)
        {
            // A left click opens the mode picker with no initial prompt.
            if (!IsMyID(hitObject))
            {
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                StartConversationInteraction();
            }
        }
        
        // Shows/hides a small chat hint badge on the avatar's head (mouse-over + click) to invite interaction.
        
        private void ShowChatHint()
        {
            // Anchor the hint just above the top of this character's own collider (works for child & adult
            // avatars), then let the shared badge handle frame + PNG loading and per-hover visibility.
            Collider col = GetComponent<Collider>();
            // Places the hint 0.35 above the collider top, measured from the pivot. For example,
            // bounds max y 1.9 with position y 0.1 gives 2.15. Without a collider the offset is
            // 2.1.
            float yOffset = col != null ? (col.bounds.max.y - transform.position.y) + 0.35f : 2.1f;
            AvatarChatHintBadge.Show(transform, yOffset, null);
        }
        
        // The name shown in the ask menu: the display name if set, else the prefab name (without "(Clone)").
      
        private string DisplayTitle()
        {
            if (!string.IsNullOrEmpty(DisplayName))
            {
                return DisplayName;
            }
            // For example, an unnamed object called "Guide(Clone)" is titled "Guide".
            return gameObject.name.Replace("(Clone)", "").Trim();
        }

        // Sends a prompt to whichever conversation currently has this character/team open, or returns false
        // if there isn't one (so the caller can fall back to the native dialog).
        public bool TrySendToOpenConversation(string prompt)
        {
            // An empty or null prompt is never routed and returns false.
            if (string.IsNullOrEmpty(prompt))
            {
                return false;
            }

            // Any of these singletons may be missing. A missing one is passed to the resolver as
            // false or null.
            var pres = Miveno.Chatbots.Presentation.PresentationController.Instance;
            var team = Miveno.Chatbots.Team.TeamConversationController.Instance;
            var chatbot = ChatbotConversationHandler.Instance;

            // The resolver decides the route from the team, presentation, panel and conversation
            // state. This method only carries out the chosen route.
            switch (Miveno.Chatbots.Team.Core.MarkerRouteResolver.Resolve(
                        IsTeamMember(), GetTeamId(),
                        pres != null && pres.PresentationActive, pres != null && pres.IAmPresenter,
                        pres != null ? pres.PresentingTeamId : null,
                        team != null && team.IsPanelOpen, team != null ? team.ActiveTeamId : null,
                        chatbot != null && chatbot.Active, IsInActiveConversation,
                        GetCharacterId(), pres != null ? pres.PresentingCharacterId : null))
            {
                // Presentation route: asks as presenter, as the team when this avatar has a team
                // id, otherwise as the single character.
                case Miveno.Chatbots.Team.Core.MarkerRoute.Presentation:
                    AvatarChatHintBadge.Hide();
                    if (IsTeamMember())
                    {
                        pres.AskTeamAsPresenter(GetTeamId(), DisplayTitle(), prompt);
                    }
                    else
                    {
                        pres.AskCharacterAsPresenter(GetCharacterId(), DisplayTitle(), prompt);
                    }
                    return true;

                // Local team route: the prompt goes to the open team panel under this avatar's
                // team id.
                case Miveno.Chatbots.Team.Core.MarkerRoute.LocalTeam:
                    AvatarChatHintBadge.Hide();
                    team.AskTeam(GetTeamId(), prompt);
                    return true;

                // Local single route: the prompt goes to the conversation handler's current
                // conversation.
                case Miveno.Chatbots.Team.Core.MarkerRoute.LocalSingle:
                    AvatarChatHintBadge.Hide();
                    chatbot.SubmitPrompt(prompt);
                    return true;

                // No route means no open conversation took the prompt, and the caller falls back
                // to its own dialog.
                default:
                    return false;
            }
        }

        // Shows the in-world mode picker (local vs presentation) over this character's masked preview.
        public void StartConversationInteraction(string initialPrompt = null)
        {
            // Hides the hint before the picker opens.
            AvatarChatHintBadge.Hide();

            var pres = Miveno.Chatbots.Presentation.PresentationSession.Instance;
            // Tells the picker whether a presentation session is already active. Both choices
            // capture initialPrompt so the prompt survives the picker.
            bool hasExisting = pres != null && pres.IsActive;
            Miveno.Chatbots.UI.ChatModePickerUI.Show(
                DisplayTitle(), Description, hasExisting,
                () => StartLocalConversation(initialPrompt),
                () => StartPresentationConversation(initialPrompt));
        }

        // Local episode path: if the player has no token, prompt for one first (then retry this), otherwise hand
        // the multi-turn conversation to the unified ChatbotConversationHandler and open it. Reuses the existing
        // credentials prompt as fallback when the unified handler is not in this scene.
        private void StartLocalConversation(string initialPrompt = null)
        {
            AvatarChatHintBadge.Hide();

            // Without a stored token, the user is asked for one first. The retry reopens the mode
            // picker, not this method.
            if (!Miveno.Chatbots.Team.Core.PlayerTokenStore.Default.HasToken)
            {
                if (BearerTokenPromptUI.Instance != null)
                {
                    if (IsTeamMember())
                    {
                        BearerTokenPromptUI.Instance.PromptForTeam(GetTeamId(), () => StartConversationInteraction(initialPrompt));
                    }
                    else
                    {
                        BearerTokenPromptUI.Instance.PromptForCharacter(GetCharacterId(), () => StartConversationInteraction(initialPrompt));
                    }
                }
                else
                {
                    // Without the prompt UI the call ends here. The method returns whether or not
                    // a prompt was shown.
                    Debug.LogWarning("[AssetLibraryObject] No BearerTokenPromptUI in scene; cannot prompt for token.");
                }
                return;
            }

            // Team avatars: open the multi-turn team panel for this object's team (singles are never members
            // here — they go through the in-window AskCharacter path instead).
            if (IsTeamMember())
            {
                // Team members go to the team panel: a given prompt is asked directly, otherwise
                // the panel just opens for the team.
                var team = Miveno.Chatbots.Team.TeamConversationController.Instance;
                if (team == null)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(initialPrompt))
                {
                    team.AskTeam(GetTeamId(), initialPrompt);
                }
                else
                {
                    team.OpenTeam(GetTeamId());
                }
                return;
            }

            // If the credentials window or the conversation window is already open, nothing
            // happens and initialPrompt is dropped.
            if ((PRINOLORCredentialsUI.Instance != null && PRINOLORCredentialsUI.Instance.Active) ||
                (ChatbotConversationHandler.Instance != null && ChatbotConversationHandler.Instance.Active))
            {
                return; // a window is already open
            }

            // An ongoing conversation with this character reopens its window and submits the
            // prompt. An ongoing conversation with another character opens the interrupt UI with
            // this object as the new partner.
            if (ChatbotConversationHandler.Instance != null && ChatbotConversationHandler.Instance.ActiveConversation)
            {
                if (IsInActiveConversation)
                {
                    ChatbotConversationHandler.Instance.ToggleChatbotConversationHandlerWindow();
                    if (!string.IsNullOrEmpty(initialPrompt))
                    {
                        ChatbotConversationHandler.Instance.SubmitPrompt(initialPrompt);
                    }
                }
                else if (PRINOLORInterruptConversationUI.Instance != null)
                {
                    PRINOLORInterruptConversationUI.Instance.TogglePRINOLORInterruptConversationUI();
                    PRINOLORInterruptConversationUI.Instance.SetNewConversationPartner(this);
                }
            }
            else if (PRINOLORCredentialsUI.Instance != null)
            {
                // With no conversation yet, the credentials UI opens with this object as the
                // partner. A given prompt is submitted to the handler straight away.
                PRINOLORCredentialsUI.Instance.ToggleCredentialsUI();
                PRINOLORCredentialsUI.Instance.SetConversationPartner(this);

                if (!string.IsNullOrEmpty(initialPrompt) && ChatbotConversationHandler.Instance != null)
                {
                    ChatbotConversationHandler.Instance.SubmitPrompt(initialPrompt);
                }
            }
        }

        // Presentation path: ask this character or its team as a presentation — the answer is relayed to the
        // scene-wide presentation panel. Prompts for a token first if none is stored.
        private void StartPresentationConversation(string initialPrompt = null)
        {
            // Same token gate as the local path, but the retry re-enters this presentation path
            // directly.
            if (!Miveno.Chatbots.Team.Core.PlayerTokenStore.Default.HasToken)
            {
                if (BearerTokenPromptUI.Instance != null)
                {
                    // Re-enter the same presentation path after the token is stored (same callback pattern as
                    // StartLocalConversation), instead of silently dropping the press after token entry.
                    if (IsTeamMember())
                    {
                        BearerTokenPromptUI.Instance.PromptForTeam(GetTeamId(), () => StartPresentationConversation(initialPrompt));
                    }
                    else
                    {
                        BearerTokenPromptUI.Instance.PromptForCharacter(GetCharacterId(), () => StartPresentationConversation(initialPrompt));
                    }
                }
                return;
            }

            // The title is computed once and used for both team and single presentations.
            string title = DisplayTitle();
            if (IsTeamMember())
            {
                var pres = Miveno.Chatbots.Presentation.PresentationController.Instance;
                if (pres == null)
                {
                    return;
                }
                // A prompt is asked as presenter; without one, a presenter session is only begun
                // for the team.
                if (!string.IsNullOrEmpty(initialPrompt))
                {
                    pres.AskTeamAsPresenter(GetTeamId(), title, initialPrompt);
                }
                else
                {
                    pres.BeginAsPresenterTeam(GetTeamId(), title);
                }
                return;
            }

            var char_pres = Miveno.Chatbots.Presentation.PresentationController.Instance;
            if (char_pres == null)
            {
                return;
            }
            // Same split for a single character, keyed by its character id.
            if (!string.IsNullOrEmpty(initialPrompt))
            {
                char_pres.AskCharacterAsPresenter(GetCharacterId(), title, initialPrompt);
            }
            else
            {
                char_pres.BeginAsPresenterCharacter(GetCharacterId(), title);
            }
        }

        // Visual layer functions: To show that objects are selected
        // Adds Outline to the current library object, given they are not already outlined
        // Named AddOutlineToChildren but it also shows the billboard and hover text of an attached database file
        private void AddOutlineToChildren()
        {
            Debug.Log("AddOutlineToChildren called");
            // Showing the outline also shows the file billboard and hover text, so they appear
            // only while the object is highlighted.
            if (billboardMesh != null)
            {
                // Activate the billboard mesh
                billboardMesh.SetActive(true);
            }

            if (hoverText != null)
            {
                // Activate the hover text component
                hoverText.enabled = true;
                hoverText.gameObject.SetActive(true);
            }

            // Collects the MeshRenderers of this object and all its children, which can include
            // the billboard, so a new Outline goes on each renderer.
            var renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (var r in renderers)
            {
                // IGNORE TEXTMESHPRO OBJECTS - Hover text should be an own gameObject but this is a safety check
                if (r.gameObject.GetComponent<TextMeshPro>() != null)
                {
                    continue; // Skip TextMeshPro objects
                }

                // Each call adds new components. Callers check isOutlined first so a hovered
                // object does not stack outlines.
                Outline outline = r.gameObject.AddComponent<Outline>();
                outlines.Add(outline);
                outline.OutlineMode = outlineMode;
                // reddish color, if the object can't be placed
                outline.OutlineColor = AssetLibraryManager.Instance.placementBlocked
                    ? cantBePlacedColor
                    : outlineColor;
                outline.OutlineWidth = outlineWidth;
            }

            // The billboard and hover text are children, so any outline the loop gave them is
            // destroyed again here.
            if (billboardMesh != null)
            {
                // Remove the outline component from the billboard mesh if it exists
                Outline billboardOutline = billboardMesh.GetComponent<Outline>();
                if (billboardOutline != null)
                {
                    Destroy(billboardOutline);
                }
            }
            if(hoverText != null)
            {
                // Remove the outline component from the hover text if it exists
                Outline hoverTextOutline = hoverText.GetComponent<Outline>();
                if (hoverTextOutline != null)
                {
                    Destroy(hoverTextOutline);
                }
            }
        }

        // Updates the outline color for the library object
        private void UpdateOutlineColorInChildren()
        {
            // Called on every hit while the preview is hovered, so the color follows
            // placementBlocked as the preview moves.
            foreach (var o in outlines)
            {
                o.OutlineColor = AssetLibraryManager.Instance.placementBlocked
                    ? cantBePlacedColor
                    : outlineColor;
            }
        }

        // Removes Outline from the library object, given they are already outlined
        protected void RemoveOutlineFromChildren()
        {
            // Destroys the tracked outlines and hides the file billboard and hover text again.
            foreach (var outline in outlines)
            {
                Destroy(outline);
            }

            if (billboardMesh != null)
            {
                // Deactivate the billboard mesh
                billboardMesh.SetActive(false);
            }

            if (hoverText != null)
            {
                // Deactivate the hover text component
                hoverText.enabled = false;
                hoverText.gameObject.SetActive(false);
            }
        }

        // Displays text in the instructionTooltip, rather useful for function removal
        private void DisplayRemovalInstructions(string instruction)
        {
            // Shows the given instruction and puts the spawner's name in the object tooltip.
            AssetLibraryUIManager.Instance.instructionTooltip.UpdateTooltipValue(instruction);
            AssetLibraryUIManager.Instance.instructionTooltip.ToggleTooltip(true);

            AssetLibraryUIManager.Instance.objectTooltip.ToggleTooltip(true);
            AssetLibraryUIManager.Instance.objectTooltip.UpdateTooltipValue(spawnerUsername);
        }

        // Checks if the object is this object, comparing instanceIDs
        protected bool IsMyID(UnityEngine.Object hitObject)
        {
            // Compares GameObject instance ids. The argument has to be the GameObject, because a
            // component has a different id.
            return myInstanceID == hitObject.GetInstanceID();
        }


        ///// CLIENT TRIGGERED
        // This method runs logic, when the user clicks over a object with a database file attached
        private void HandleDatabaseFileObjectClicked(GameObject hitObject)
        {
            // Reached only in normal mode for file objects. A left click loads the file URL in the
            // shared web browser and runs the transfer button's action.
            if (IsMyID(hitObject) && databaseFile.IsValidDatabaseFile() && Input.GetMouseButtonDown(0))
            {
                DatabaseFileAccessManager.Instance.GetWebbrowser().WebView.LoadUrl(databaseFile.GetFileUrl());
                BrowserButtonsController.Instance.OnTransferButtonClicked();
            }
        }



        // Method performs logic enabling deletion of file assignments to an object
        // If the delete assignment clicks the object
        // then send a Command to the server to inform the other clients that the databaseFile ref is no more.
        private void HandleDeleteFileAssignment(UnityEngine.GameObject hitObject)
        {
            if (!IsMyID(hitObject))
            {
                return;
            }

            // Same rule the server applies in CallerCanEditObject: the spawner, an admin or a
            // professor.
            UserProfileSettings uProfile = MainManager.Instance.UserProfileSettings;
            bool userCanEditObject = spawnerUsername == uProfile.username || uProfile.role == "ROLE_ADMIN" ||
                                     uProfile.role == "ROLE_PROFESSOR";
            string tooltipInstruction;

            // The tooltip text depends on whether a file is linked and whether this user may edit
            // it.
            if (!isDatabaseFileObject)
            {
                tooltipInstruction = "Keine Datei mit diesem Objekt verknüpft!";
            }
            else if (!userCanEditObject)
            {
                tooltipInstruction = "Dateiverknüpfung stammt von einem anderen Nutzer!";
            }
            else
            {
                tooltipInstruction = "Verknüpfte Datei wird entfernt!";
            }

            AssetLibraryUIManager.Instance.overwriteTooltip.ToggleTooltip(true);
            AssetLibraryUIManager.Instance.overwriteTooltip.UpdateTooltipValue(tooltipInstruction);

            // A permitted click sends the delete command even when no file is linked, and tells
            // the list UI the assignment was removed.
            if (userCanEditObject && Input.GetMouseButtonDown(0))
            {
                CmdDeleteFileAssignment();
                DatabaseFileListUI.Instance.FileAssignmentDeleted();
            }
        }


        /// <summary>
        /// Method runs logic relating to object repositioning in "BuildMode"
        /// </summary>
        /// <param name="hitObject">GameObject</param>
        private void HandleObjectRepositioning(UnityEngine.GameObject hitObject)
        {
            UserProfileSettings uProfile = MainManager.Instance.UserProfileSettings;
            // Repositioning object while not already repositioning
            if (!AssetLibraryManager.Instance.isRepositioningObject)
            {
                if (IsMyID(hitObject))
                {
                    // && binds tighter than ||, so this allows the spawner when their role is
                    // ROLE_USER, or any admin or professor.
                    if (spawnerUsername == uProfile.username && uProfile.role == "ROLE_USER" ||
                        uProfile.role == "ROLE_ADMIN" || uProfile.role == "ROLE_PROFESSOR")
                    {
                        if (Input.GetKeyDown(KeyCode.R))
                        {
                            // Hands this object to the manager for moving, then clears the active
                            // file id so a selected file is not attached during the move.
                            AssetLibraryManager.Instance.HandleRepositionPrefab(this);
                            DatabaseFileListUI.Instance.SetActiveId(-1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method handles the reattachment of a databaseFile, which has been repositioned; This is needed, because
        /// the Command from when the file was initially selected, is too fast to register the new object. Thus for
        /// this multiple attempts to command when the repositioning has been selected.
        /// </summary>
        /// <param name="hitObject"></param>
        /// <returns></returns>
        private async void HandleDbFileReattachment(UnityEngine.GameObject hitObject)
        {
            // Runs only on the object being repositioned while a file is waiting to be reattached.
            if (IsMyID(hitObject) && AssetLibraryManager.Instance.isRepositioningDatabaseFile)
            {
                dbFileReattachmentInProgress = true;
                // Waits 500 ms before sending the command, so the repositioned object is ready to
                // receive it.
                await Task.Delay(500);
                    
                DatabaseFile previousDatabaseFile =
                    AssetLibraryManager.Instance.repositionObjectDatabaseFile;
                    
                if (previousDatabaseFile == null)
                {
                    Debug.LogError("Database file is null during repositioning.");
                }
                else if (previousDatabaseFile.IsValidDatabaseFile())
                {
                    Debug.Log("Attaching database file to object: " + this.gameObject.name);
                    // Resets the local id before sending the stored file's media id in the attach
                    // command.
                    databaseFileId = -1;
                    CmdAttachDatabaseFileToObject(previousDatabaseFile.GetMediaId());
                }
                else
                {
                    Debug.LogError("Invalid database file during repositioning.");
                }
                    
                // The manager's reattachment state is cleared whatever the outcome, so each
                // repositioning gets exactly one attempt.
                AssetLibraryManager.Instance.isRepositioningDatabaseFile = false;
                AssetLibraryManager.Instance.repositionObjectDatabaseFile = null;
                AssetLibraryManager.Instance.reattachDbFileFlag = false;
                dbFileReattachmentInProgress = false;
            }
        }
        
        
        
        /// <summary>
        /// Method attaches a databaseFile to an object after the repositioning has been performed
        /// This is needed, because the object is instantiated and than repositioned, which fails,
        /// because the commands which calls the logic to set the correct DatabaseFileId is not
        /// executed because this method has been called twice
        /// </summary>
        /// <param name="dbFileId"></param>
        public void AttachDatabaseFileAfterRepositioning(int dbFileId) {
            // Public entry for other code to attach a file by media id through the
            // permission-checked command.
            CmdAttachDatabaseFileToObject(dbFileId);
        }

        // This method hanldes the instruction tooltip, when trying to perform an operation 
        private void HandleInstructionTooltip(UnityEngine.GameObject hitObject)
        {
            // Shown only for this object while it is not yet placed, meaning the preview under the
            // pointer.
            if(IsMyID(hitObject) && !isPlaced) {
            if (AssetLibraryManager.Instance.placementBlocked)
                {
                    AssetLibraryUIManager.Instance.instructionTooltip.ToggleTooltip(true);
                    AssetLibraryUIManager.Instance.instructionTooltip.UpdateTooltipValue("Du kannst hier kein Objekt platzieren!");
                    // When placement is blocked, the sit tooltip is also reset so it cannot offer
                    // to seat the avatar there.
                    AssetLibraryUIManager.Instance.ResetSitTooltip();
                }
                else
                {
                    AssetLibraryUIManager.Instance.instructionTooltip.UpdateTooltipValue("Drücke die linke Maustaste um das Objekt zu platzieren!");
                    AssetLibraryUIManager.Instance.instructionTooltip.ToggleTooltip(true);
                }
            }
        }
        
        // This methods handles the editing/highlighting of library game objects
        protected void HandleObjectOutlining(UnityEngine.GameObject hitObject)
        {
            // Handling the outlined state with object coloring enabled. Because either state can be met, there 
            // needs to be a bool, that covers both cases
            bool gameModeColorMenu = GameStateManager.Instance.CurrentState == GameState.ColoringMenu;

            // outlining given game objects in "build Mode"
            if (IsMyID(hitObject) && !isOutlined)
            {
                // return if asset is being placed and it is NOT a test object and not a database file
                if (gameModeColorMenu == false && AssetLibraryManager.Instance.isPlacingPrefab && !isTestSpawnObject && !isDatabaseFileObject)
                {
                    // While a prefab is being placed, ordinary objects are not outlined on hover.
                    // Only the preview and file objects are.
                    return;
                }

                // The flag is set right after adding so the next hit on the same object does not
                // add a second outline.
                AddOutlineToChildren();
                isOutlined = true;
            }
            // removing outlines from given game objects in "build Mode"
            else if (!IsMyID(hitObject) && isOutlined)
            {
                //return if is being placed and it IS a test object
                if (gameModeColorMenu == false && AssetLibraryManager.Instance.isPlacingPrefab &&
                    isTestSpawnObject && !isDatabaseFileObject)
                {
                    // While placing, the preview keeps its outline even when the pointer leaves
                    // it.
                    return;
                }

                RemoveOutlineFromChildren();
                isOutlined = false;
            }

            // Keep updating colorblock of Outline component, because it can't be placed
            if (IsMyID(hitObject) && isOutlined && AssetLibraryManager.Instance.isPlacingPrefab && isTestSpawnObject && !gameModeColorMenu)
            {
                // Refreshes the preview's outline color on each hit, red while placementBlocked is
                // true.
                UpdateOutlineColorInChildren();
            }
        }


        /// <summary>
        /// Method handles outlining for "coloringMenu"
        /// </summary>
        /// <param name="hitObject">GameObject</param>
        protected void HandleObjectOutliningColoringSelection(UnityEngine.GameObject hitObject)
        {
            // Checks if object is colorable before every other operation regarding the selection of the object
            if (IsMyID(hitObject) && isNotColorable) return;
            
            // First hover in selection mode adds the outline and registers this object with the
            // selection manager as outlined.
            if (IsMyID(hitObject) && !isOutlined && !hasOutlineForColoringSelection && !isSelectedForColoring)
            {
                // Set outline component to true on all children objects
                AddOutlineToChildren();
                isOutlined = true;
                // This bool serves the purpose of disabling/enabling the outline component to make selected
                // objects stand out
                hasOutlineForColoringSelection = true;
                // Adds object to coloringSelection list, which is used for changing the colors of selected objects
                ColoringObjSelectionManager.Instance.AddOutlinedObject(hitObject);
            }
            
             else if (!IsMyID(hitObject) && isOutlined && hasOutlineForColoringSelection && !isSelectedForColoring)
            {
                // Leaving the object disables its outlines instead of destroying them, unless it
                // is selected, in which case the outline stays on.
                foreach (var o in gameObject.GetComponentsInChildren<Outline>())
                {
                    // Disable outline component instead of removing it, since the selected objects need to be ONLY
                    // visible, when an outline is visible too, since this would confuse the user
                    o.enabled = false;
                }
                isOutlined = false;
            }
            // this handles disabling outlined components, enabling them again when selected and not mouseover
            else if (IsMyID(hitObject) && !isOutlined && hasOutlineForColoringSelection)
            {
                // Hovering again re-enables the existing components. For example: hover adds
                // outlines, leaving disables them, hovering again enables the same components.
                foreach (var o in gameObject.GetComponentsInChildren<Outline>())
                {
                    // enable again
                    o.enabled = true;
                }

                isOutlined = true;
            }
        }

        
        ///// CLIENT TRIGGERED
        private void HandleObjectRemoval(UnityEngine.GameObject hitObject)
        {
            if (!IsMyID(hitObject)) return;
            if (!isPlaced) return;
            UserProfileSettings uProfile = MainManager.Instance.UserProfileSettings;

            // Admins and professors may remove any placed object. Other users may remove only
            // objects they spawned, and only with the ROLE_USER role.
            if (uProfile.role is "ROLE_ADMIN" or "ROLE_PROFESSOR" ||
                uProfile.role == "ROLE_USER" && uProfile.username == spawnerUsername)
            {
                DisplayRemovalInstructions("Drücke Entf um das Objekt zu entfernen!");

                // Delete asks the manager to remove the object.
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    AssetLibraryManager.Instance.RequestRemovePrefab(gameObject);
                }
            }
            else
            {
                DisplayRemovalInstructions("Du kannst dieses Objekt nicht entfernen!");
            }
        }

        /// <summary>
        /// This method adds or removes an asset library object to the coloringObjectSelectionList
        /// </summary>
        /// <param name="hitObject"></param>
        private void HandleAddObjToColoringList(UnityEngine.GameObject hitObject)
        {
            // abort if not own object
            if (!IsMyID(hitObject)) return;
            if (IsMyID(hitObject) && isNotColorable) return;

            // A left click on a prefab-layer object toggles its selection in the coloring manager
            // under myInstanceID.
            if (hitObject.layer == LayerMask.NameToLayer("AssetLibraryPrefab") && Input.GetMouseButtonDown(0))
            {
                // checks to see if object is already added
                if (isSelectedForColoring)
                {
                    isSelectedForColoring = false;
                    ColoringObjSelectionManager.Instance.RemoveObjFromSelectedItems(myInstanceID);
                }
                else
                {
                    isSelectedForColoring = true;
                    ColoringObjSelectionManager.Instance.AddObjToSelectedItemsList(hitObject, myInstanceID);
                }
            }
        }

        // Maps the asset category of this object to its library category
        public LibraryCategory GetLibraryCategory()
        {
            // Categories other than these three map to Raumdesign_Objekte.
            if (assetLibraryCategory == AssetLibraryCategory.Raumdesign_Objekte)
            {
                return LibraryCategory.Raumdesign_Objekte;
            }

            if (assetLibraryCategory == AssetLibraryCategory.Materialien_Objekte)
            {
                return LibraryCategory.Materialien_Objekte;
            }

            if (assetLibraryCategory == AssetLibraryCategory.Didaktik_Charaktere)
            {
                return LibraryCategory.Didaktik_Charaktere;
            }

            return LibraryCategory.Raumdesign_Objekte;
        }

        public bool IsDatabaseFileObject()
        {
            return isDatabaseFileObject;
        }

        // Returns the attached database file, or null if none is validly attached
        public DatabaseFile GetDatabaseFile()
        {
            // Returns null, with an error log, unless a valid file is linked and
            // isDatabaseFileObject is set.
            if (databaseFile == null || !databaseFile.IsValidDatabaseFile() || !isDatabaseFileObject)
            {
                Debug.LogError("Database file is not valid or null.");
                return null;
            }

            return databaseFile;
        }


        /// <summary>
        /// Clears flags only. Any Outline components stay on the object.
        /// </summary>
        public void ResetOutlineAndSelectedParameters()
        {
            SetIsOutlined(false);
            SetIsSelectedForColoring(false);
        }

        /// <summary>
        /// Also clears the coloring-outline marker, so the next coloring hover adds fresh outlines.
        /// </summary>
        public void ResetAllColoringAndOutlineParameters()
        {
            SetIsOutlined(false);
            SetIsSelectedForColoring(false);
            SetHasOutlineForColoringSelection(false);
        }
        
        private void SetIsOutlined(bool state)
        {
            isOutlined = state;
        }

        public bool GetIsOutlined()
        {
            return isOutlined;
        }

        private void SetIsSelectedForColoring(bool state)
        {
            isSelectedForColoring = state;
        }

        public bool GetIsSelectedForColoring()
        {
            return isSelectedForColoring;
        }
        
        private void SetHasOutlineForColoringSelection(bool state)
        {
            hasOutlineForColoringSelection = state;
        }

        public bool GetHasOutlineForcoloringSelection()
        {
            return hasOutlineForColoringSelection;
        }


        // THIS CODE RUNS ON THE CLIENT TRIGGERED BY A CLIENT
        private void HandleEditableObjects(UnityEngine.GameObject hitObject)
        {
            // Only editable objects show the edit tooltip. Permission uses the same owner, admin
            // or professor rule.
            if (!IsMyID(hitObject)) return;
            if (!isEditable) return;

            UserProfileSettings uProfile = MainManager.Instance.UserProfileSettings;
            bool userCanEditObject = spawnerUsername == uProfile.username || uProfile.role == "ROLE_ADMIN" ||
                           uProfile.role == "ROLE_PROFESSOR";

            if (userCanEditObject)
            {
                // Activate Tooltip
                AssetLibraryUIManager.Instance.editTooltip.ToggleTooltip(true);
                AssetLibraryUIManager.Instance.editTooltip.UpdateTooltipValue("Press E to edit the object.");

                // E clears the edit tooltip, opens the editing menu for editID with this object,
                // and toggles the asset library UI.
                if (Input.GetKeyDown(KeyCode.E))
                {
                    AssetLibraryUIManager.Instance.ResetEditTooltip();
                    EditableObjectsMenuCoordinator.Instance.OpenEditingMenu(editID, this.gameObject);
                    AssetLibraryUIManager.Instance.ToggleAssetLibraryUI();
                }
            }
        }

        // This is responsible for resetting the tooltips, when there is no library object being hitted currently
        private void ResetTooltipsWhenNotOverObject(UnityEngine.GameObject hitObject)
        {
            // Every instance runs this, so a hit on a non-library object resets tooltips in normal
            // and build mode only.
            var gameState = GameStateManager.Instance.CurrentState;

            // Ensure tooltips are reset when the user is not over any object
            if (gameState == GameState.Normal || gameState == GameState.BuildMode)
            {
                if (!IsMyID(hitObject))
                {
                    if (hitObject.GetComponent<AssetLibraryObject>() == null)
                    {
                        // If the hit object is not this object and not an AssetLibraryObject, reset tooltips
                        AssetLibraryUIManager.Instance.ResetTooltips();
                    }
                }
            }
        }
        
        
        
        
        /// <summary>
        /// This method serves the purpose of adding a selected databaseFile to the clicked object
        /// </summary>
        /// <param name="hitObject">GameObject</param>
        private void HandleAddSelectedDatabaseFile(UnityEngine.GameObject hitObject)
        {
            if (!IsMyID(hitObject)) return;

            // Prevents operation on object if it can't be assigned a database file
            if (!allowDbFileAttachment) return;


            UserProfileSettings uProfile = MainManager.Instance.UserProfileSettings;
            bool userCanEditObject = spawnerUsername == uProfile.username || uProfile.role == "ROLE_ADMIN" ||
                                     uProfile.role == "ROLE_PROFESSOR";
            // Reads the media id of the file currently selected in the list UI. This path runs
            // only while one is selected.
            int databaseFileIdCache = DatabaseFileListUI.Instance.GetActiveDbFile().GetMediaId();
            bool dbFileIsNOTAssignedToObject = databaseFileId != databaseFileIdCache;
            string tooltipInstruction;

            // The tooltip text depends on whether a file is already linked and whether this user
            // may change it.
            if (!isDatabaseFileObject)
            {
                tooltipInstruction = !userCanEditObject
                    ? "Objekt wurde von einem anderen Benutzer platziert!"
                    : "Datei verknüpfen!";
            }
            else
            {
                tooltipInstruction = !userCanEditObject
                    ? "Dateiverknüpfung stammt von einem anderen Nutzer!"
                    : "Verknüpfte Datei wird überschrieben!";
            }


            // The tooltip appears only when the selected file differs from the one already linked.
            if (dbFileIsNOTAssignedToObject)
            {
                AssetLibraryUIManager.Instance.overwriteTooltip.ToggleTooltip(true);
                AssetLibraryUIManager.Instance.overwriteTooltip.UpdateTooltipValue(tooltipInstruction);
            }

            // A permitted click sends the attach command, and the server checks the caller's
            // rights again.
            if (userCanEditObject && Input.GetMouseButtonDown(0))
            {
                CmdAttachDatabaseFileToObject(databaseFileIdCache);
            }
        }

        public bool IsAiCharacter()
        {
            return isAiCharacter;
        }

        // The character identity for this avatar (empty = none). The synced copy populates on every client; the
        // serialized value covers place-time before the first sync lands.
        public string GetCharacterId()
        {
            // The synced value wins once it is set. Otherwise the serialized value covers the time
            // before the first sync. For example, sync "" with serialized "c1" returns "c1".
            return !string.IsNullOrEmpty(syncCharacterId) ? syncCharacterId : characterId;
        }

        // Team this member belongs to, if any (empty = not part of a team).
        public string GetTeamId()
        {
            // Same fallback as the character id. Setting the synced id to empty therefore brings
            // back any baked teamId.
            return !string.IsNullOrEmpty(syncTeamId) ? syncTeamId : teamId;
        }

        // True when this avatar is an AI character with a team id.
        public bool IsTeamMember()
        {
            // A team member needs both the AI flag and a non-empty team id from GetTeamId.
            return isAiCharacter && !string.IsNullOrEmpty(GetTeamId());
        }

        // Admin command: sets (or clears) a dropped-in avatar's team membership, replicated to all clients via SyncVars.
        // Empty/empty clears. Calls from users who are neither admin nor professor are ignored.
        [Command(requiresAuthority = false)]
        public void CmdBindToTeam(string newTeamId, string newCharacterId, NetworkConnectionToClient sender = null)
        {
            // Any client may call this command, so the server checks the caller's role before
            // changing anything.
            PlayerComponent caller = GetCaller(sender);
            if (caller.role != "ROLE_ADMIN" && caller.role != "ROLE_PROFESSOR")
            {
                return;
            }
            // SyncVars replicate the new ids to every client. Empty values fall back to the
            // serialized ids in the getters.
            syncTeamId = newTeamId;
            syncCharacterId = newCharacterId;
        }

        /// <summary>
        /// Server-side variant of CmdBindToTeam, sets the team membership directly on the server
        /// </summary>
        /// <param name="newTeamId">Team id, empty clears</param>
        /// <param name="newCharacterId">Character id, empty clears</param>
        [Server]
        public void ServerBindToTeam(string newTeamId, string newCharacterId)
        {
            // Server-only path that sets the same SyncVars with no role check.
            syncTeamId = newTeamId;
            syncCharacterId = newCharacterId;
        }

        
        
        // ============ DATABASE FILE LOGIC ============
        [Command(requiresAuthority = false)]
        private void CmdAttachDatabaseFileToObject(int dbFileId, NetworkConnectionToClient sender = null)
        {
            Debug.Log($"[COMMAND] CmdAttachDatabaseFileToObject: old={databaseFileId}, new={dbFileId}, isServer={isServer}, isClient={isClient}");
            // The server repeats the client's owner, admin or professor rule for the actual
            // caller.
            if (!CallerCanEditObject(sender)) return;
            // Setting the SyncVar replicates the id, and the hook rebuilds or clears the billboard
            // on each instance.
            databaseFileId = dbFileId; // Triggering hook
        }

        
        [Command(requiresAuthority = false)]
        private void CmdDeleteFileAssignment(NetworkConnectionToClient sender = null)
        {
            if (!CallerCanEditObject(sender)) return;
            // -1 makes the hook drop the file, billboard and hover text.
            databaseFileId = -1; // Triggering hook
        }

        // The synced player of a command's caller; the host's own calls come without a sender
        private static PlayerComponent GetCaller(NetworkConnectionToClient sender)
        {
            // A command without a sender falls back to the server's local connection and reads its
            // player component.
            return (sender ?? NetworkServer.localConnection).identity.GetComponent<PlayerComponent>();
        }

        // The clients' rule for linking and unlinking files, checked on the server for the caller
        private bool CallerCanEditObject(NetworkConnectionToClient sender)
        {
            PlayerComponent caller = GetCaller(sender);
            // Same rule the clients use before offering file linking and unlinking.
            return spawnerUsername == caller.username || caller.role == "ROLE_ADMIN" || caller.role == "ROLE_PROFESSOR";
        }
        
    }
}
