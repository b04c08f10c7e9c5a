using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's asset library part: the manager with the catalogue's assets, the library window
    /// with its category and subcategory tabs, content areas, card prefabs and tooltips, the editing
    /// menu coordinator, the mouse tooltip, and the windows the library opens and closes (file list,
    /// rounded wall menu) in the plainest form their issues extend; the colouring window is the
    /// colouring part's.
    /// </summary>
    public partial class RoomScene
    {
        static readonly string[] Subcategories =
        {
            "didaktikCharaktere:Didaktik:Charaktere", "didaktikMethoden:Didaktik:Methoden", "didaktikTeams:Didaktik:Teams",
            "raumdesignObjekte:Raumdesign:Objekte", "raumdesignSzenarien:Raumdesign:Szenarien", "raumdesignLicht:Raumdesign:Licht",
            "raumdesignFarbe:Raumdesign:Farbe", "materialienObjekte:Materialien:Objekte", "materialienDokumente:Materialien:Dokumente"
        };

        public AssetLibraryManager AssetLibrary;

        /// <summary>
        /// Builds the library: the manager with the catalogue's assets (placed on the floor, the
        /// raycaster reporting them in build mode), the room's chairs near which an AI avatar sits,
        /// and the window the HUD's library button opens.
        /// </summary>
        void BuildAssetLibrary()
        {
            Transform managers = Thing("AssetLibraryManagers", Root.transform, Vector3.zero).transform;
            int layer = AssetCatalog.NamedLayer(AssetCatalog.LayerName);
            AssetLibrary = new GameObject("AssetLibraryManager", typeof(NetworkIdentity)).AddComponent<AssetLibraryManager>();
            AssetLibrary.transform.SetParent(managers, false);
            Set(AssetLibrary, "assetLibrary", AssetCatalog.Build(Prefabs));
            Set(AssetLibrary, "billboardSprites", AssetCatalog.Billboards(Prefabs));
            Set(AssetLibrary, "placementLayerMask", (LayerMask)~(1 << layer));
            var raycaster = Root.GetComponentInChildren<AssetLibraryRaycaster>(true);
            raycaster.assetLibraryLayerMask = 1 << layer;
            // Outside build mode the mouse also finds the library's objects: AI characters to talk to, linked files to open.
            raycaster.defaultLayerMask |= 1 << layer;
            managers.gameObject.AddComponent<EditableObjectsMenuCoordinator>();
            foreach (GameObject chair in Chairs)
            {
                var near = chair.AddComponent<BoxCollider>();
                near.isTrigger = true;
                near.center = new Vector3(0, 0.5f, 0);
                near.size = new Vector3(1.5f, 1, 1.5f);
            }

            var tooltip = Add<Canvas>("MouseTooltip", managers);
            tooltip.renderMode = RenderMode.WorldSpace;
            Text("Text", tooltip.transform, "Klicken");
            Set(managers.gameObject.AddComponent<MouseTooltipManager>(), "tooltip", tooltip.gameObject);

            GameObject library = Node("AssetLibraryUI", Canvas);
            var ui = Add<AssetLibraryUIManager>("AssetLibraryUIWindow", library.transform);
            Transform window = ui.transform;
            Set(ui, "defaultColor", Color.white);
            Set(ui, "selectedColor", new Color(1f, 0.8f, 0.2f));
            Set(ui, "didaktikButton", Button("DidaktikButton", window, "Didaktik"));
            Set(ui, "raumdesignButton", Button("RaumdesignButton", window, "Raumdesign"));
            Set(ui, "materialienButton", Button("MaterialienButton", window, "Materialien"));
            // The rows behind the subcategory buttons; the buttons stay active, as the highlight finds
            // their labels.
            foreach (string row in new[] { "didaktik", "raumdesign", "materialien" })
                Set(ui, row + "Subcategories", Add<Image>(char.ToUpper(row[0]) + row.Substring(1) + "Row", window).gameObject);
            Transform subcategories = Node("Subcategories", window).transform;

            Transform viewport = Node("Viewport", Node("Scroll View", Node("Background", window).transform).transform).transform;
            Set(ui, "scrollView", ScrollView(viewport.parent, ui, "scrollViewCanvasGroup"));
            var documents = ScrollView(Node("DocumentScrollView", window).transform, ui, "documentScrollViewCanvasGroup");
            Set(ui, "documentScrollView", documents);
            Set(ui, "colorScrollView", ScrollView(Node("ColorScrollView", window).transform, ui, "colorScrollViewCanvasGroup"));
            Set(ui, "scrollbar", (RectTransform)Node("Scrollbar", window).transform);
            foreach (string entry in Subcategories)
            {
                string[] parts = entry.Split(':');
                Set(ui, parts[0] + "Button", Button(parts[1] + parts[2] + "Button", subcategories, parts[2]));
                Transform area = parts[0] == "materialienDokumente" ? documents.transform : viewport;
                Set(ui, parts[0] + "ContentArea", Node(parts[1] + parts[2] + "Content", area).transform);
            }

            foreach (string name in new[] { "instruction", "object", "overwrite", "edit", "sit" })
            {
                var tip = Add<UITooltip>(char.ToUpper(name[0]) + name.Substring(1) + "Tooltip", Canvas);
                tip.value = Text("Value", tip.transform, "");
                tip.GetComponent<CanvasGroup>().blocksRaycasts = false;
                Set(ui, name + "Tooltip", tip);
            }

            Set(ui, "previewPrefab", Add<Image>("PreviewCard", Prefabs).gameObject);
            Set(ui, "characterDisplayPrefab", CharacterCard(Prefabs));
            Set(ui, "characterDisplays", new GameObject[0]);

            Add<DatabaseFileListUI>("DatabaseFileList", Canvas);
            Text("Title", Add<EO_RoundedWallUIManager>("RoundedWallMenu", Canvas).transform, "Runde Wand bearbeiten");

            AssetLibraryWindow = ui;
        }

        static ScrollRect ScrollView(Transform view, AssetLibraryUIManager ui, string canvasGroupField)
        {
            Set(ui, canvasGroupField, view.gameObject.AddComponent<CanvasGroup>());
            return view.gameObject.AddComponent<ScrollRect>();
        }

        /// <summary>The character card prefab: the card (its place button), the preview container and
        /// the text box holding the header and description stack.</summary>
        static GameObject CharacterCard(Transform prefabs)
        {
            var card = Add<UICharacterDisplay>("CharacterCard", prefabs);
            card.gameObject.AddComponent<Image>();
            card.gameObject.AddComponent<Button>();
            Set(card, "previewContainer", Node("PreviewContainer", card.transform).transform);
            Transform stack = Node("Texts", Node("TextBox", card.transform).transform).transform;
            Set(card, "headerText", Text("Header", stack, ""));
            Set(card, "descriptionText", Text("Description", stack, ""));
            return card.gameObject;
        }
    }
}
