/*
 * Builds the lobby's avatar menu in code as part of LobbyScene, using the SceneBuilder helpers.
 * BuildAvatarMenu registers the preset models and portraits under an inactive holder, adds the
 * user avatar manager to the managers object and fills its presets, then builds the preview box
 * and the preview, selection and creation panels and hands those panels to the panel manager.
 * Components are wired through Set with their field names, so each name must match a field on the
 * target type. The preview box sits far below the scene with one camera per capture mode.
 */
using System.Linq;
using ReadyPlayerMe;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The lobby's avatar menu: the preview box with its cameras, the user's avatar manager with the presets, and the
    /// preview, selection and creation panels with the Ready Player Me creator.
    /// </summary>
    public partial class LobbyScene
    {
        /// <summary>
        /// Filled by BuildAvatarMenu; the panels and the box are created there too, so none of
        /// these are set before it runs.
        /// </summary>
        public UserAvatarManager AvatarManager;
        public AvatarPreviewBox PreviewBox;
        public AvatarPreviewPanel AvatarPreview;
        public AvatarSelectionPanel AvatarSelection;
        public AvatarCreationPanel AvatarCreation;

        /// <summary>The preset avatars' models and portraits (imported art in the project, placeholders here).</summary>
        static readonly string[] PresetAvatars = { "Lena", "Mia", "Sophie", "Jonas", "Leon", "Paul" };

        /// <summary>The tag manager's layer of the preview box.</summary>
        const int AvatarPreviewLayer = 30;

        /// <summary>
        /// Needs Root and PanelManager to exist already, since the prefab holder and the preview
        /// box are parented to Root and the panels are added to PanelManager.
        /// </summary>
        void BuildAvatarMenu(Transform canvas, GameObject managers)
        {
            // Names the layer at index 30 so code can look it up as "AvatarPreview".
            LayerMask.SetLayerName(AvatarPreviewLayer, "AvatarPreview");
            // Prefab assets sit under an inactive holder: they never wake, their copies do.
            GameObject prefabs = Node("AvatarPrefabs", Root.transform);
            prefabs.SetActive(false);
            foreach (string name in PresetAvatars)
            {
                GameObject model = Placeholders.AvatarModel(name);
                model.transform.SetParent(prefabs.transform, false);
                Assets.Register("Avatars/" + name, model);
                // Each preset name registers both a model and a blank 64×64 portrait under the
                // same "Avatars/" path.
                Assets.Register("Avatars/" + name, Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)));
            }

            AvatarManager = managers.AddComponent<UserAvatarManager>();
            // Presets come from Resources folders rather than the registered models.
            AvatarManager.FemalePresets = Resources.LoadAll<AvatarPreset>("AvatarPresets/Female").ToList();
            AvatarManager.MalePresets = Resources.LoadAll<AvatarPreset>("AvatarPresets/Male").ToList();
            // Indexing [0] needs at least one preset under AvatarPresets/Female, otherwise it
            // throws.
            AvatarManager.defaultAvatar = AvatarManager.FemalePresets[0].ReadyPlayerMeURL;
            Set(AvatarManager, "urlConfig", new UrlConfig());
            // The animator controllers and avatar definitions are empty named objects, one pair
            // per gender.
            Set(AvatarManager, "femaleAnimatorController", new RuntimeAnimatorController { name = "FemaleAnimator" });
            Set(AvatarManager, "femaleAvatarDefintion", new Avatar { name = "FemaleAvatar" });
            Set(AvatarManager, "maleAnimatorController", new RuntimeAnimatorController { name = "MaleAnimator" });
            Set(AvatarManager, "maleAvatarDefintion", new Avatar { name = "MaleAvatar" });

            BuildPreviewBox();
            AvatarPreview = BuildAvatarPreview(canvas);
            // The selection panel gets the prefab holder because its preset entry prefab is placed
            // there, inactive like the models.
            AvatarSelection = BuildAvatarSelection(canvas, prefabs.transform);
            AvatarCreation = BuildAvatarCreation(canvas);
            // Registering the three panels lets the panel manager open them by their PanelID.
            PanelManager.UIPanels.AddRange(new UIPanel[] { AvatarPreview, AvatarSelection, AvatarCreation });
        }

        /// <summary>Away from everything else: an anchor for the model and one camera per capture mode.</summary>
        void BuildPreviewBox()
        {
            GameObject box = new GameObject("AvatarPreviewBox");
            box.transform.SetParent(Root.transform, false);
            // At y = -100 the box is far from the lobby, so its cameras see the avatar without the
            // scene around it.
            box.transform.position = new Vector3(0f, -100f, 0f);
            PreviewBox = box.AddComponent<AvatarPreviewBox>();
            GameObject anchor = new GameObject("AvatarAnchor");
            anchor.transform.SetParent(box.transform, false);
            Set(PreviewBox, "avatarAnchor", anchor.transform);
            // Camera i takes heights[i] and distances[i]: the first stands at 1 m height 3 m away,
            // the last at 1.6 m height 0.7 m away, so they frame from the whole body to the face.
            float[] heights = { 1f, 1.35f, 1.6f }, distances = { 3f, 1.5f, 0.7f };
            var cameras = new Camera[heights.Length];
            for (int i = 0; i < cameras.Length; i++)
            {
                // Each camera is named after the CameraCaptureMode with its index, so the array's
                // order follows that enum's first three values.
                cameras[i] = new GameObject(((CameraCaptureMode)i).ToString()).AddComponent<Camera>();
                cameras[i].transform.SetParent(box.transform, false);
                cameras[i].transform.localPosition = new Vector3(0f, heights[i], distances[i]);
                // The cameras sit on the box's +z side and turn 180° about y to look back at the
                // anchor at the box's origin.
                cameras[i].transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }
            Set(PreviewBox, "captureCameras", cameras);
        }

        static AvatarPreviewPanel BuildAvatarPreview(Transform canvas)
        {
            var panel = Panel<AvatarPreviewPanel>("AvatarPreview", canvas, PanelID.AvatarPreview);
            Set(panel, "nicknameText", Text("Nickname", panel.transform, ""));
            // The loading indicator is wired as a GameObject, so the panel can show and hide it as
            // a whole.
            Set(panel, "avatarPreviewLoadingIndicator", Text("LoadingIndicator", panel.transform, "Avatar wird geladen …").gameObject);
            Set(panel, "presetAvatarSelectionBtn", Button("PresetAvatarButton", panel.transform, "Avatar auswählen"));
            Set(panel, "customAvatarSelectionBtn", Button("CustomAvatarButton", panel.transform, "Eigenen Avatar erstellen"));
            GameObject banner = Node("CustomAvatarBanner", panel.transform);
            Text("BannerText", banner.transform, "Dein eigener Avatar wird mit Ready Player Me erstellt.");
            // The banner holds its text and its confirm and cancel buttons as children, so hiding
            // the banner hides them too.
            Set(panel, "avatarPreBanner", banner);
            Set(panel, "preBannerConfirmButton", Button("BannerConfirmButton", banner.transform, "Weiter"));
            Set(panel, "preBannerCancelButton", Button("BannerCancelButton", banner.transform, "Abbrechen"));
            return panel;
        }

        static AvatarSelectionPanel BuildAvatarSelection(Transform canvas, Transform prefabs)
        {
            var panel = Panel<AvatarSelectionPanel>("AvatarSelection", canvas, PanelID.AvatarSelection);
            Set(panel, "ShowFemalePresetsButton", Button("FemalePresetsButton", panel.transform, "Weiblich"));
            Set(panel, "ShowMalePresetsButton", Button("MalePresetsButton", panel.transform, "Männlich"));
            // The entry prefab lives under the inactive holder, so it never wakes itself; both
            // preset windows share it.
            var entry = Add<Button>("AvatarPresetEntry", prefabs);
            // A new Button has no graphic, so an Image is added and used as its target graphic.
            entry.targetGraphic = entry.gameObject.AddComponent<Image>();
            Set(panel, "FemaleAvatarPresetSelectionWindow", PresetWindow("FemalePresets", panel.transform, OutfitGenderFilter.Female, entry.gameObject));
            Set(panel, "MaleAvatarPresetSelectionWindow", PresetWindow("MalePresets", panel.transform, OutfitGenderFilter.Male, entry.gameObject));
            Set(panel, "avatarPreviewLoadingIndicator", Text("LoadingIndicator", panel.transform, "Avatar wird geladen …").gameObject);
            Set(panel, "CancelAvatarButton", Button("CancelAvatarButton", panel.transform, "Abbrechen"));
            Button confirm = Button("ConfirmAvatarButton", panel.transform, "Auswählen");
            Set(panel, "ConfirmAvatarButton", confirm);
            // The text is searched with inactive children included, so it is found even while the
            // panel is hidden.
            Set(panel, "confirmAvatarButtonText", confirm.GetComponentInChildren<TextMeshProUGUI>(true));
            // The confirm button switches between these colours and texts to show whether the
            // current avatar is already chosen.
            Set(panel, "ConfirmAvatarButtonSelectedColor", new Color(0.3f, 0.7f, 0.4f, 1f));
            Set(panel, "ConfirmAvatarButtonUnselectedColor", Color.white);
            Set(panel, "ConfirmAvatarButtonSelectedText", "Ausgewählt");
            Set(panel, "ConfirmAvatarButtonUnselectedText", "Auswählen");
            return panel;
        }

        static AvatarPresetSelectionUIWindow PresetWindow(string name, Transform parent, OutfitGenderFilter filter, GameObject entry)
        {
            var window = Add<AvatarPresetSelectionUIWindow>(name, parent);
            var grid = Add<GridLayoutGroup>("Grid", window.transform);
            // The same grid serves as the parent of the preset entries and, through its
            // RectTransform, of their previews.
            Set(window, "PresetParent", grid);
            Set(window, "presetPreviewParents", (RectTransform)grid.transform);
            Set(window, "avatarPresetEntryPrefab", entry);
            // The filter makes each window list only the manager's presets of one gender.
            Set(window, "listAvatarManagerPresetsFilter", filter);
            return window;
        }

        /// <summary>The creator prefab: its state machine with the gender step, the editor and the end state.</summary>
        static AvatarCreationPanel BuildAvatarCreation(Transform canvas)
        {
            var panel = Panel<AvatarCreationPanel>("AvatarCreation", canvas, PanelID.AvatarCreation);
            Set(panel, "exitCreationButton", Button("ExitCreatorButton", panel.transform, "Schließen"));
            var creator = Add<MivenoAvatarCreatorStateMachine>("AvatarCreator", panel.transform);
            // The creator begins at the gender step, before the editor and the end state.
            creator.startingState = StateType.GenderSelection;
            Set(creator, "backButton", Button("CreatorBackButton", creator.transform, "Zurück"));
            Set(panel, "avatarCreatorStateMachine", creator);

            var gender = Add<GenderSelection>("GenderSelection", creator.transform);
            Text("Title", gender.transform, "Wähle die Figur deines Avatars");
            Set(gender, "feminineButton", Button("FeminineButton", gender.transform, "Weiblich"));
            Set(gender, "masculineButton", Button("MasculineButton", gender.transform, "Männlich"));
            var editor = Add<MivenoAvatarCreatorSelection>("AvatarEditor", creator.transform);
            // The editor's category buttons come from a MivenoCategoryUICreator on its own child
            // object.
            Set(editor, "categoryUICreator", Add<MivenoCategoryUICreator>("Categories", editor.transform));
            Set(editor, "saveButton", Button("SaveAvatarButton", editor.transform, "Speichern"));
            var end = Add<EndState>("EndState", creator.transform);
            // All three states start inactive; the state machine is set to begin at
            // GenderSelection.
            foreach (State state in new State[] { gender, editor, end })
            {
                state.gameObject.SetActive(false);
            }
            return panel;
        }
    }
}
