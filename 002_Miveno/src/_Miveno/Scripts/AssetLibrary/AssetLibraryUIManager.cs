/*
 * Builds and drives the asset library window: it renders a preview image for each library asset
 * into one content area per LibraryCategory, lets the user switch between the three top-level
 * groups and their subcategories, and forwards clicks on a preview as a SpawnPlacementTestPrefab
 * event. Previews are built when the local player object spawns and destroyed when it is removed.
 * A pending counter tracks the asynchronous preview renders; once all have finished, the placed
 * character cards are set up, missing cards are built, all cards are sorted and the team tab is
 * filled. activeCategory is the shared state read by SetButtons and then ToggleContentCategory,
 * and button listeners exist only while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Miveno.Scripts.UI;
using Miveno.Chatbots.Team;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Pointer enter and exit over the window block and release camera zoom.
    /// </summary>
    public class AssetLibraryUIManager : UIWindow, IPointerEnterHandler, IPointerExitHandler
    {
        // Singleton
        public static AssetLibraryUIManager Instance;

        /// <summary>
        /// Template instantiated for each preview; it needs an Image, whose sprite is replaced by
        /// the rendered texture, and it receives a Button and a HoverEffect at runtime.
        /// </summary>
        [SerializeField] private GameObject previewPrefab;
        /// <summary>
        /// Card template cloned for Didaktik_Charaktere assets that no entry of characterDisplays
        /// already covers; when unassigned, no cards are built.
        /// </summary>
        [SerializeField] private GameObject characterDisplayPrefab;
        /// <summary>
        /// Cards placed beforehand; each one holding a UICharacterDisplay is initialised with the
        /// character content area, and its AssetLibraryPrefab marks that prefab as already having a
        /// card.
        /// </summary>
        [SerializeField] private GameObject[] characterDisplays;
        [SerializeField] private ScrollRect scrollView;
        [SerializeField] private CanvasGroup scrollViewCanvasGroup;
        [SerializeField] private ScrollRect documentScrollView;
        [SerializeField] private CanvasGroup documentScrollViewCanvasGroup;
        [SerializeField] private ScrollRect colorScrollView;
        [SerializeField] private CanvasGroup colorScrollViewCanvasGroup;
        /// <summary>
        /// Shared scrollbar whose top and bottom offsets switch between the two pairs below,
        /// depending on whether the documents view is shown.
        /// </summary>
        [SerializeField] private RectTransform scrollbar;
        /// <summary>
        /// Offsets passed to SetTop and SetBottom: 40 and 38 while Materialien_Dokumente is active,
        /// 10 and -3 for every other category.
        /// </summary>
        private float scrollbarTopDocuments = 40f;
        private float scrollbarTop = 10f;
        private float scrollbarBottomDocuments = 38f;
        private float scrollbarBottom = -3f;
        [Header("Content Areas")] [SerializeField]
        private Transform didaktikCharaktereContentArea;
        [SerializeField] private Transform didaktikMethodenContentArea;
        [SerializeField] private Transform didaktikTeamsContentArea;
        [SerializeField] private Transform raumdesignObjekteContentArea;
        [SerializeField] private Transform raumdesignSzenarienContentArea;
        [SerializeField] private Transform raumdesignLichtContentArea;
        [SerializeField] private Transform raumdesignFarbeContentArea;
        [SerializeField] private Transform materialienObjekteContentArea;
        [SerializeField] private Transform materialienDokumenteContentArea;
        /// <summary>
        /// Maps each of the nine subcategories to its content area; filled once in
        /// SetupDictionaries and iterated by ToggleContentCategory and RemoveAllPreviews.
        /// </summary>
        private Dictionary<LibraryCategory, Transform> contentAreaDict = new();

        /// <summary>
        /// Public so other components can set their text; the Reset methods below clear the text
        /// and hide them.
        /// </summary>
        [Header("Tooltips")] [SerializeField] public UITooltip instructionTooltip;
        [SerializeField] public UITooltip objectTooltip;
        [SerializeField] public UITooltip overwriteTooltip;
        [SerializeField] public UITooltip editTooltip;
        [SerializeField] public UITooltip sitTooltip;

        /// <summary>
        /// Top-level group buttons; each one opens the first subcategory of its group.
        /// </summary>
        [Header("Category Buttons")] [SerializeField]
        private Button didaktikButton;
        [SerializeField] private Button raumdesignButton;
        [SerializeField] private Button materialienButton;
        
        [Header("Subcategory Buttons")] [SerializeField]
        private Button didaktikCharaktereButton;
        [SerializeField] private Button didaktikMethodenButton;
        [SerializeField] private Button didaktikTeamsButton;
        [SerializeField] private Button raumdesignObjekteButton;
        [SerializeField] private Button raumdesignSzenarienButton;
        [SerializeField] private Button raumdesignLichtButton;
        [SerializeField] private Button raumdesignFarbeButton;
        [SerializeField] private Button materialienObjekteButton;
        [SerializeField] private Button materialienDokumenteButton;
        private Button[] buttonArray = new Button[7];
        /// <summary>
        /// SetButtons highlights the button whose key matches activeCategory and dims the rest.
        /// </summary>
        private Dictionary<LibraryCategory, Button> buttonDict = new(); // Button LibraryCategory
        
        [Header("Subcategory Layouts")] [SerializeField]
        private GameObject didaktikSubcategories;
        [SerializeField] private GameObject raumdesignSubcategories;
        [SerializeField] private GameObject materialienSubcategories;

        [Header("Teams Tab")] [SerializeField]
        private TeamTabController teamTabController;

        /// <summary>
        /// Currently selected subcategory; written only by ToggleSubcategory and read on each open,
        /// so the window reopens on the last tab chosen.
        /// </summary>
        private LibraryCategory activeCategory;
        
        [Header("Textcolors")] [SerializeField]
        private Color defaultColor;
        [SerializeField] private Color selectedColor;
        
        private bool localPlayerSpawned = true;
        private bool cursorOnWindow;
        
        private ColorBlock colors;
        /// <summary>
        /// Scratch field holding the text color chosen by the last ChangeButtonHighlight call.
        /// </summary>
        private Color color;
        
        /// <summary>
        /// Number of preview renders still outstanding; set by the first pass of LoadPreviews and
        /// counted down by OnPreviewComplete.
        /// </summary>
        private int pendingPreviews = 0;

        [SerializeField] Material greenMaterial;

        /// <summary>
        /// Registers the singleton, subscribes to the player spawn, player destroy and window close
        /// events, and fills the lookup dictionaries. Dictionary.Add throws on a duplicate key, so
        /// SetupDictionaries must run only once per instance.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            Instance = this;

            // Register Events
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);

            SetupDictionaries();
        }

        /// <summary>
        /// Hides the object and instruction tooltips at start; the overwrite, edit and sit tooltips
        /// are left as they are.
        /// </summary>
        private void Start()
        {
            objectTooltip.ToggleTooltip(false);
            instructionTooltip.ToggleTooltip(false);
        }

        /// <summary>
        /// Both dictionaries list the same nine categories. LibraryCategory.None is in neither, so
        /// looking it up through GetContentArea or SetScrollViewContent throws
        /// KeyNotFoundException.
        /// </summary>
        private void SetupDictionaries()
        {
            // Content Areas
            contentAreaDict.Add(LibraryCategory.Didaktik_Charaktere, didaktikCharaktereContentArea);
            contentAreaDict.Add(LibraryCategory.Didaktik_Methoden, didaktikMethodenContentArea);
            contentAreaDict.Add(LibraryCategory.Didaktik_Teams, didaktikTeamsContentArea);
            contentAreaDict.Add(LibraryCategory.Raumdesign_Objekte, raumdesignObjekteContentArea);
            contentAreaDict.Add(LibraryCategory.Raumdesign_Szenarien, raumdesignSzenarienContentArea);
            contentAreaDict.Add(LibraryCategory.Raumdesign_Licht, raumdesignLichtContentArea);
            contentAreaDict.Add(LibraryCategory.Raumdesign_Farbe, raumdesignFarbeContentArea);
            contentAreaDict.Add(LibraryCategory.Materialien_Objekte, materialienObjekteContentArea);
            contentAreaDict.Add(LibraryCategory.Materialien_Dokumente, materialienDokumenteContentArea);
            
            // Buttons
            buttonDict.Add(LibraryCategory.Didaktik_Charaktere, didaktikCharaktereButton);
            buttonDict.Add(LibraryCategory.Didaktik_Methoden, didaktikMethodenButton);
            buttonDict.Add(LibraryCategory.Didaktik_Teams, didaktikTeamsButton);
            buttonDict.Add(LibraryCategory.Raumdesign_Objekte, raumdesignObjekteButton);
            buttonDict.Add(LibraryCategory.Raumdesign_Szenarien, raumdesignSzenarienButton);
            buttonDict.Add(LibraryCategory.Raumdesign_Licht, raumdesignLichtButton);
            buttonDict.Add(LibraryCategory.Raumdesign_Farbe, raumdesignFarbeButton);
            buttonDict.Add(LibraryCategory.Materialien_Objekte, materialienObjekteButton);
            buttonDict.Add(LibraryCategory.Materialien_Dokumente, materialienDokumenteButton);
        }

        /// <summary>
        /// Called on every open and paired with RemoveButtonListeners on close, so each button
        /// holds one listener at a time instead of gaining one per open. Top-level buttons jump to
        /// the first subcategory of their group.
        /// </summary>
        private void AddButtonListeners()
        {
            didaktikButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Didaktik_Charaktere));
            raumdesignButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Raumdesign_Objekte));
            materialienButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Materialien_Objekte));
            
            didaktikCharaktereButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Didaktik_Charaktere));
            didaktikMethodenButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Didaktik_Methoden));
            didaktikTeamsButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Didaktik_Teams));
            raumdesignObjekteButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Raumdesign_Objekte));
            raumdesignSzenarienButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Raumdesign_Szenarien));
            raumdesignLichtButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Raumdesign_Licht));
            raumdesignFarbeButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Raumdesign_Farbe));
            materialienObjekteButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Materialien_Objekte));
            materialienDokumenteButton.onClick.AddListener(() => ToggleSubcategory(LibraryCategory.Materialien_Dokumente));
        }

        /// <summary>
        /// RemoveAllListeners clears only listeners added from code, so listeners set up in the
        /// Inspector stay.
        /// </summary>
        private void RemoveButtonListeners()
        {
            didaktikButton.onClick.RemoveAllListeners();
            raumdesignButton.onClick.RemoveAllListeners();
            materialienButton.onClick.RemoveAllListeners();
            
            didaktikCharaktereButton.onClick.RemoveAllListeners();
            didaktikMethodenButton.onClick.RemoveAllListeners();
            didaktikTeamsButton.onClick.RemoveAllListeners();
            raumdesignObjekteButton.onClick.RemoveAllListeners();
            raumdesignSzenarienButton.onClick.RemoveAllListeners();
            raumdesignLichtButton.onClick.RemoveAllListeners();
            raumdesignFarbeButton.onClick.RemoveAllListeners();
            materialienObjekteButton.onClick.RemoveAllListeners();
            materialienDokumenteButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Any global CloseUIWindow event runs the full close path, whether or not this window is
        /// open.
        /// </summary>
        private void OnCloseUIWindow(object obj)
        {
            CloseAssetLibraryUI();
        }

        /// <summary>
        /// Rebuilds all previews each time the local player object spawns.
        /// </summary>
        private void OnLocalPlayerObjectSpawned(object args)
        {
            localPlayerSpawned = true;
            LoadPreviews();
        }

        /// <summary>
        /// Destroys every preview and card, so the next spawn builds them again from scratch.
        /// </summary>
        private void OnLocalPlayerObjectDestroyed(object obj)
        {
            localPlayerSpawned = false;
            RemoveAllPreviews();
        }

        /// <summary>
        /// Clears and hides four of the five tooltips; the sit tooltip is reset only through
        /// ResetSitTooltip.
        /// </summary>
        public void ResetTooltips()
        {
            objectTooltip.UpdateTooltipValue("");
            objectTooltip.ToggleTooltip(false);
            
            instructionTooltip.UpdateTooltipValue("");
            instructionTooltip.ToggleTooltip(false);
            
            overwriteTooltip.UpdateTooltipValue("");
            overwriteTooltip.ToggleTooltip(false);
            
            editTooltip.UpdateTooltipValue("");
            editTooltip.ToggleTooltip(false);
        }
        
        public void ResetOverwriteTooltip()
        {
            overwriteTooltip.UpdateTooltipValue("");
            overwriteTooltip.ToggleTooltip(false);
        }
        
        public void ResetEditTooltip()
        {
            editTooltip.UpdateTooltipValue("");
            editTooltip.ToggleTooltip(false);
        }
        
        public void ResetSitTooltip()
        {
            sitTooltip.UpdateTooltipValue("");
            sitTooltip.ToggleTooltip(false);
        }
        
        /// <summary>
        /// Uses the Active flag inherited from UIWindow to choose between opening and closing.
        /// </summary>
        public void ToggleAssetLibraryUI()
        {
            if (Active)
            {
                CloseAssetLibraryUI();
            }
            else
            {
                OpenAssetLibraryUI();
            }
        }
        
        /// <summary>
        /// Blocks camera zoom while the cursor is over the window and records that in
        /// cursorOnWindow.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            cursorOnWindow = true;
            SimplePlayerMovement.Instance.BlockCameraZoom(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            cursorOnWindow = false;

            if(AssetLibraryManager.Instance.isPlacingPrefab) return; // wenn ein Prefab verschoben wird, wird die Kamera wieder freigegeben bevor das Prefab in den Rohdaten gelöscht wird. (verursacht Fehler)
            SimplePlayerMovement.Instance.BlockCameraZoom(false);
        }

        /// <summary>
        /// Highlights only the subcategory button matching activeCategory and, through SetCategory,
        /// its group button and subcategory row. When activeCategory matches no key, every
        /// subcategory button is dimmed and the group buttons and rows keep their previous state.
        /// </summary>
        private void SetButtons()
        {
            foreach (KeyValuePair<LibraryCategory, Button> button in buttonDict)
            {
                if (button.Key != activeCategory)
                {
                    ChangeButtonHighlight(false, button.Value);
                }
                else
                {
                    ChangeButtonHighlight(true, button.Value);
                    SetCategory(button.Key);
                }
            }
        }

        /// <summary>
        /// Highlights the group that owns the given subcategory and shows only that group's
        /// subcategory row, so one row is active afterwards. For example, Raumdesign_Licht lights
        /// raumdesignButton and hides the Didaktik and Materialien rows.
        /// </summary>
        private void SetCategory(LibraryCategory category)
        {
            switch (category)
            {
                case LibraryCategory.None:
                    break;
                case LibraryCategory.Didaktik_Charaktere:
                case LibraryCategory.Didaktik_Methoden:
                case LibraryCategory.Didaktik_Teams:
                    ChangeButtonHighlight(true, didaktikButton);
                    didaktikSubcategories.SetActive(true);
                    ChangeButtonHighlight(false, raumdesignButton);
                    raumdesignSubcategories.SetActive(false);
                    ChangeButtonHighlight(false, materialienButton);
                    materialienSubcategories.SetActive(false);
                    break;
                case LibraryCategory.Raumdesign_Objekte:
                case LibraryCategory.Raumdesign_Szenarien:
                case LibraryCategory.Raumdesign_Licht:
                case LibraryCategory.Raumdesign_Farbe:
                    ChangeButtonHighlight(false, didaktikButton);
                    didaktikSubcategories.SetActive(false);
                    ChangeButtonHighlight(true, raumdesignButton);
                    raumdesignSubcategories.SetActive(true);
                    ChangeButtonHighlight(false, materialienButton);
                    materialienSubcategories.SetActive(false);
                    break;
                case LibraryCategory.Materialien_Objekte:
                case LibraryCategory.Materialien_Dokumente:
                    ChangeButtonHighlight(false, didaktikButton);
                    didaktikSubcategories.SetActive(false);
                    ChangeButtonHighlight(false, raumdesignButton);
                    raumdesignSubcategories.SetActive(false);
                    ChangeButtonHighlight(true, materialienButton);
                    materialienSubcategories.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// The background Image alpha shows selection: 1 when selected, 0 otherwise, with its RGB
        /// kept. The text takes selectedColor or defaultColor with alpha forced to 1, so a
        /// defaultColor with alpha 0.5 is still drawn opaque. The button needs an Image on its own
        /// object and a TMP_Text beneath it.
        /// </summary>
        private void ChangeButtonHighlight(bool state, Button targetButton)
        {
            color = state ? selectedColor : defaultColor;
            Image buttonImage = targetButton.gameObject.GetComponent<Image>();
            Color imageColor = buttonImage.color;
            
            if (state)
            {
                imageColor.a = 1f;
                buttonImage.color = imageColor;

                TMP_Text text = targetButton.GetComponentInChildren<TMP_Text>();
                text.color = color;
                // imageColor is reused here to hold the text color while its alpha is raised.
                imageColor = text.color;
                imageColor.a = 1f;
                text.color = imageColor;
            }
            else
            {
                imageColor.a = 0f;
                buttonImage.color = imageColor;
                
                TMP_Text text = targetButton.GetComponentInChildren<TMP_Text>();
                text.color = color;
                imageColor = text.color;
                imageColor.a = 1f;
                text.color = imageColor;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a category missing from contentAreaDict, such as None.
        /// </summary>
        private Transform GetContentArea(LibraryCategory category)
        {
            return contentAreaDict[category];
        }

        /// <summary>
        /// Walks every content area once. Areas other than the active one are hidden and, for
        /// documents and color, their side UIs are closed. The active area is shown in one of three
        /// ways: in the main scroll view for most categories, through the coloring selection menu
        /// for Raumdesign_Farbe, or in the document scroll view with the database file list for
        /// Materialien_Dokumente.
        /// </summary>
        private void ToggleContentCategory()
        {
            foreach (KeyValuePair<LibraryCategory, Transform> contentArea in contentAreaDict)
            {
                if (contentArea.Key != activeCategory)
                {
                    contentArea.Value.gameObject.SetActive(false);
                    
                    // If not active but toggles to inactive, check which category is set to inactive.
                    if (contentArea.Key == LibraryCategory.Materialien_Dokumente)
                    {
                        // Leaving the documents tab hides its scroll view, closes the file list if
                        // it is open and restores the scrollbar offsets 10 and -3. This runs on
                        // every call while any other category is active.
                        SetCanvasGroup(documentScrollViewCanvasGroup, false);

                        if (DatabaseFileListUI.Instance.Active)
                        {
                            ToggleDatabaseUI();
                        }
                        scrollbar.SetTop(scrollbarTop);
                        scrollbar.SetBottom(scrollbarBottom);
                    }

                    // Closes the coloring selection menu only if it is open, because the call
                    // toggles it.
                    if (contentArea.Key == LibraryCategory.Raumdesign_Farbe && UIColoringObjSelectionMenu.Instance.Active)
                    {
                        UIColoringObjSelectionMenu.Instance.ToggleUIColoringObjSelectionMenu();
                    }
                }
                else if (activeCategory != LibraryCategory.Materialien_Dokumente && activeCategory != LibraryCategory.Raumdesign_Farbe)
                {
                    // The main scroll view's content is pointed at the active area, so one
                    // ScrollRect serves all the plain categories.
                    SetCanvasGroup(scrollViewCanvasGroup, true);
                    
                    contentArea.Value.gameObject.SetActive(true);
                    scrollView.content = contentArea.Value as RectTransform;
                    scrollbar.gameObject.SetActive(true);
                }
                else if (activeCategory == LibraryCategory.Raumdesign_Farbe)
                {
                    // Both scroll views and the scrollbar are hidden and the coloring selection
                    // menu takes their place. The menu is opened only if it is not open already,
                    // because its method toggles.
                    SetCanvasGroup(scrollViewCanvasGroup, false);
                    SetCanvasGroup(colorScrollViewCanvasGroup, false);

                    if (!UIColoringObjSelectionMenu.Instance.Active)
                    {
                        UIColoringObjSelectionMenu.Instance.ToggleUIColoringObjSelectionMenu();
                    }
                    
                    scrollbar.gameObject.SetActive(false);
                }
                else if (activeCategory == LibraryCategory.Materialien_Dokumente)
                {
                    // The documents area scrolls in its own view, with the scrollbar moved to the
                    // 40 and 38 offsets. The file list is opened only if it is not already open,
                    // because ToggleDatabaseUI toggles.
                    SetCanvasGroup(scrollViewCanvasGroup, false);
                    SetCanvasGroup(documentScrollViewCanvasGroup, true);
                    
                    documentScrollView.content = contentArea.Value as RectTransform;
                    
                    if (!DatabaseFileListUI.Instance.Active)
                    {
                        ToggleDatabaseUI();
                    }

                    scrollbar.gameObject.SetActive(true);
                    scrollbar.SetTop(scrollbarTopDocuments);
                    scrollbar.SetBottom(scrollbarBottomDocuments);
                }
            }
        }

        /// <summary>
        /// Runs two passes over the library. The first counts the assets that will be rendered,
        /// skipping null entries and team avatars in Didaktik_Charaktere, so pendingPreviews is
        /// final before any render can complete. The second starts the renders and collects the
        /// character assets for BuildCharacterCardsForUncarded. For example, four entries with one
        /// null and one team avatar give pendingPreviews 2.
        /// </summary>
        private void LoadPreviews()
        {
            pendingPreviews = 0;
            _singleCharacterAssets.Clear();
            List<AssetLibraryObject> assetLibraryObjects = AssetLibraryManager.Instance.AssetLibrary.Assets;
            
            foreach (AssetLibraryObject assetLibraryObject in assetLibraryObjects)
            {
                if (assetLibraryObject == null)
                {
                    continue;
                }

                if (IsHiddenTeamAvatar(assetLibraryObject))
                {
                    continue;
                }

                pendingPreviews++;
            }

            // With nothing to render no callback would ever fire, so completion runs directly.
            // _singleCharacterAssets was just cleared, so no cards are built on this path.
            if (pendingPreviews == 0)
            {
                OnAllPreviewsComplete();
                return;
            }

            foreach (AssetLibraryObject assetLibraryObject in assetLibraryObjects)
            {
                if (assetLibraryObject == null)
                {
                    continue;
                }

                if (IsHiddenTeamAvatar(assetLibraryObject))
                    continue;
                
                LibraryCategory category = assetLibraryObject.GetLibraryCategory();
                if (category == LibraryCategory.Didaktik_Charaktere)
                {
                    // Collected before any render finishes, so the list is complete when
                    // OnAllPreviewsComplete reads it.
                    _singleCharacterAssets.Add(assetLibraryObject);
                }

                // Every counted asset reaches this call, matching the first pass, and its preview
                // lands in the content area of its own category.
                CreatePreviewImage(assetLibraryObject.gameObject, GetContentArea(category), OnPreviewComplete);
            }
        }

        /// <summary>
        /// Team avatars in the character category get no preview and no card.
        /// </summary>
        private static bool IsHiddenTeamAvatar(AssetLibraryObject asset)
        {
            return asset.GetLibraryCategory() == LibraryCategory.Didaktik_Charaktere && asset.IsTeamAvatar;
        }

        /// <summary>
        /// Each finished render, including one with a null texture, counts down once, and
        /// completion runs when the count reaches zero; from a start of 2 that is the second call.
        /// </summary>
        private void OnPreviewComplete()
        {
            pendingPreviews--;
            Debug.Log($"Preview completed. Remaining: {pendingPreviews}");

            if (pendingPreviews <= 0)
            {
                Debug.Log("All previews finished loading!");
                OnAllPreviewsComplete();
            }
        }

        /// <summary>
        /// Order matters: placed cards are initialised, missing cards are built, and only then are
        /// all cards sorted and the team tab populated.
        /// </summary>
        private void OnAllPreviewsComplete()
        {
            SetupCharacterDisplay(didaktikCharaktereContentArea);
            BuildCharacterCardsForUncarded(didaktikCharaktereContentArea);
            
            OrderCharacterCardsByLibrary(didaktikCharaktereContentArea);

            // Avatars were just spawned, so the tab can now title real cards.
            if (teamTabController != null)
            {
                teamTabController.Populate();
            }
        }

        /// <summary>
        /// Sorts the character tab so every card follows the order of its Asset Library entry.
        /// Cards without a matching library entry are placed last.
        /// </summary>
        private void OrderCharacterCardsByLibrary(Transform contentArea)
        {
            // Only the first index of each prefab is kept, so with a library A, B, A the prefab A
            // sorts at 0 and B at 1.
            List<AssetLibraryObject> library = AssetLibraryManager.Instance.AssetLibrary.Assets;
            Dictionary<GameObject, int> orderByPrefab = new Dictionary<GameObject, int>();
            
            for (int i = 0; i < library.Count; i++)
            {
                if (library[i] == null)
                {
                    continue;
                }
                
                // First Library entry wins: hardcoded Lia/Leon precede their duplicate entries.
                if (!orderByPrefab.ContainsKey(library[i].gameObject))
                {
                    orderByPrefab.Add(library[i].gameObject, i);
                }
            }

            List<UICharacterDisplay> cards = new List<UICharacterDisplay>();
            
            // Children without a UICharacterDisplay, such as preview images, are not moved, so
            // they end up before all cards.
            foreach (Transform child in contentArea)
            {
                UICharacterDisplay card = child.GetComponent<UICharacterDisplay>();
                
                if (card != null)
                {
                    cards.Add(card);
                }
            }

            // Cards with no prefab or no library match get int.MaxValue. OrderBy is stable, so
            // equal keys keep their current relative order. Moving each card to the end in sorted
            // order leaves them in that sequence; keys 1, MaxValue, 0 become 0, 1, MaxValue.
            foreach (UICharacterDisplay card in cards.OrderBy(c =>
                         c.AssetLibraryPrefab != null && orderByPrefab.TryGetValue(c.AssetLibraryPrefab, out int order)
                             ? order
                             : int.MaxValue))
            {
                card.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Instantiates the prefab as a temporary model and asks RuntimePreviewGenerator, in
        /// orthographic mode, to render it asynchronously; the callback builds a clickable preview
        /// from the texture. onComplete is invoked on both the success path and the null-texture
        /// path, which the pending count in LoadPreviews relies on.
        /// </summary>
        private void CreatePreviewImage(GameObject prefab, Transform contentArea, Action onComplete = null)
        {
            Debug.Log("Creating preview for prefab: " + prefab.name);
            GameObject model = Instantiate(prefab);

            // OrthographicMode is a static setting, so it applies to every render requested after
            // this line.
            RuntimePreviewGenerator.OrthographicMode = true;
            RuntimePreviewGenerator.GenerateModelPreviewAsync(texture =>
            {
                // A null texture must not reach texture.width; the preview still counts
                // as complete so that pendingPreviews reaches zero.
                if (texture == null)
                {
                    Debug.LogWarning($"Preview texture was null for prefab: {prefab.name} — skipping its card.");
                    onComplete?.Invoke();
                    return;
                }

                // The preview is parented to the given content area, so it becomes visible when
                // that category is shown.
                GameObject instantiatedPreview = Instantiate(previewPrefab, contentArea);
                // The sprite covers the whole texture with a centered pivot.
                instantiatedPreview.GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                
                var btn = instantiatedPreview.AddComponent<Button>();
                // Captures the asset prefab, not the model instance, so the spawn event carries
                // the library prefab.
                btn.onClick.AddListener(() => OnPrefabClicked(instantiatedPreview, prefab));
                
                instantiatedPreview.AddComponent<HoverEffect>();
                instantiatedPreview.name = prefab.name + "_Preview";
                
                onComplete?.Invoke();
            }, model.gameObject.transform, 180, 180, false, true);
            
            Destroy(model);
        }

        /// <summary>
        /// Initialises each configured card with the content area; null entries are skipped, and
        /// entries without a UICharacterDisplay log a warning and are skipped.
        /// </summary>
        private void SetupCharacterDisplay(Transform contentArea)
        {
            if (characterDisplays == null)
            {
                return;
            }
            
            foreach (GameObject characterDisplay in characterDisplays)
            {
                if (characterDisplay == null)
                {
                    continue;
                }
                
                UICharacterDisplay display = characterDisplay.GetComponent<UICharacterDisplay>();
                
                if (display == null)
                {
                    Debug.LogWarning("AssetLibraryUIManager: characterDisplay does not contain a UICharacterDisplay Script");
                    continue;
                }

                display.Init(contentArea);
            }
        }

        /// <summary>
        /// Didaktik_Charaktere assets gathered by LoadPreviews for the current build; cleared at
        /// the start of each load.
        /// </summary>
        private readonly List<AssetLibraryObject> _singleCharacterAssets = new();
        /// <summary>
        /// Prefabs already covered by a card in characterDisplays; built lazily on the first call
        /// and reused on later calls.
        /// </summary>
        private HashSet<GameObject> _cardedPrefabs;

        /// <summary>
        /// Library (Didaktik_Charaktere) entries without a character card get one built
        /// at runtime using the scene's character card prefab.
        /// </summary>
        private void BuildCharacterCardsForUncarded(Transform contentArea)
        {
            // Without a card template nothing is built.
            if (characterDisplayPrefab == null)
            {
                return;
            }
            
            if (_cardedPrefabs == null)
            {
                _cardedPrefabs = new HashSet<GameObject>();
            
                if (characterDisplays != null)
                {
                    foreach (GameObject characterDisplay in characterDisplays)
                    {
                        if (characterDisplay == null)
                        {
                            continue;
                        }
                   
                        UICharacterDisplay display = characterDisplay.GetComponent<UICharacterDisplay>();
                   
                        if (display != null && display.AssetLibraryPrefab != null)
                        {
                            _cardedPrefabs.Add(display.AssetLibraryPrefab);
                        }
                    }
                }
            }
            
            foreach (AssetLibraryObject asset in _singleCharacterAssets)
            {
                // Assets that already have a placed card are skipped; every other asset gets one
                // new card initialised from its DisplayName and Description.
                if (asset == null || _cardedPrefabs.Contains(asset.gameObject))
                {
                    continue;
                }
                
                GameObject cardObject = Instantiate(characterDisplayPrefab, contentArea);
                UICharacterDisplay newDisplay = cardObject.GetComponent<UICharacterDisplay>();
                
                if (newDisplay == null)
                {
                    // A template without a UICharacterDisplay leaves the instantiated object
                    // uninitialised in the content area.
                    continue;
                }
                
                newDisplay.Init(asset.gameObject, asset.DisplayName, asset.Description, contentArea);
            }
        }

        /// <summary>
        /// Destroys every child of every content area, previews and cards alike. Unity defers
        /// Destroy to the end of the frame, so the children stay enumerable during the loop.
        /// </summary>
        private void RemoveAllPreviews()
        {
            foreach (Transform contentArea in contentAreaDict.Values)
            {
                foreach (Transform child in contentArea)
                {
                    if (!child)
                    {
                        continue;
                    }
                    
                    Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Only the asset prefab is forwarded; the clicked preview object is not used.
        /// </summary>
        private void OnPrefabClicked(GameObject clickedPrefab, GameObject assetPrefab)
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.SpawnPlacementTestPrefab, assetPrefab);
        }

        /// <summary>
        /// Activates the window, restores the last tab through SetButtons and
        /// ToggleContentCategory, attaches the button listeners, and announces ColoringMenu for the
        /// color tab or BuildMode otherwise. The documents view is hidden first, so
        /// ToggleContentCategory shows it only when Materialien_Dokumente is active.
        /// </summary>
        private void OpenAssetLibraryUI()
        {
            Activate(null, null, 0f);
            SetButtons();
            
            SetCanvasGroup(documentScrollViewCanvasGroup, false);
            ToggleContentCategory();
            AddButtonListeners();

            if (activeCategory != LibraryCategory.Raumdesign_Farbe)
            {
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.BuildMode);
            }
            else
            {
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.ColoringMenu);
            }
        }

        /// <summary>
        /// Closes the database file list if it is showing, deactivates the window, drops the button
        /// listeners and returns the game state to Normal.
        /// </summary>
        private void CloseAssetLibraryUI()
        {
            if (DatabaseFileListUI.Instance.IsDisplayingFileList())
            {
                DatabaseFileListUI.Instance.ToggleDatabaseFileListUI();
            }
            
            Deactivate(0f);
            RemoveButtonListeners();
            
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
        }

        /// <summary>
        /// Stores the choice first, because SetButtons and ToggleContentCategory both read
        /// activeCategory.
        /// </summary>
        private void ToggleSubcategory(LibraryCategory category)
        {
            activeCategory = category;
            SetButtons();
            ToggleContentCategory();

            if (category == LibraryCategory.Didaktik_Teams && teamTabController != null)
            {
                // Team menus may be detached after their own tab was populated, so refresh on each open.
                teamTabController.Populate();
            }
        }

        /// <summary>
        /// Shows the main scroll view and points it at the category's area without changing
        /// activeCategory or the buttons; throws KeyNotFoundException for a category missing from
        /// contentAreaDict.
        /// </summary>
        public void SetScrollViewContent(LibraryCategory category)
        {
            SetCanvasGroup(scrollViewCanvasGroup, true);
            scrollView.content = contentAreaDict[category] as RectTransform;
        }

        private void ToggleDatabaseUI()
        {
            DatabaseFileListUI.Instance.ToggleDatabaseFileListUI();
        }

        /// <summary>
        /// Shows or hides a group without deactivating its object: alpha becomes 1 or 0, and
        /// interaction and raycast blocking follow the same flag. A null group is ignored.
        /// </summary>
        private void SetCanvasGroup(CanvasGroup canvasGroup, bool state)
        {
            if (canvasGroup == null)
            {
                return;
            }
            
            canvasGroup.alpha = (state ? 1 : 0);
            canvasGroup.interactable = state;
            canvasGroup.blocksRaycasts = state;
        }
    }
}
