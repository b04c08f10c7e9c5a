using _Miveno.Scripts.AssetLibrary;
using com.convalise.UnityMaterialSymbols;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's furnishing: the podium with its info boards and control panel, the sliding double
    /// door and the animated side door in the left wall, a poster, the seating planners, and the parts
    /// of the asset library's rounded wall and planner. Players carry the tag Player the doors look
    /// for.
    /// </summary>
    public partial class RoomScene
    {
        public PodiumControlManager Podium;
        public PodiumControlPanelUI PodiumPanel;
        public DoorController[] Doors;
        public Animator SideDoorAnimator;

        void BuildSeating()
        {
            PlayerPrefab.tag = "Player";
            BuildPodium();
            BuildDoors();
            BuildPoster();
            BuildPlanners(LibraryPrefab("Stuhl"), LibraryPrefab("Tisch"));
            BuildRoundedWall(LibraryPrefab("RundeWand"));
            // The chairs (tag Chair) are enabled after the boards and planners, whose hover handlers hide
            // the cursor tooltip on any hit that is not theirs, so a chair's handler shows its tooltip last.
            foreach (GameObject chair in Chairs)
                chair.transform.SetAsLastSibling();
        }

        /// <summary>
        /// The podium on the left side, retracted (its parts and the info boards inactive), the
        /// trigger over its area, and the control panel beside it.
        /// </summary>
        void BuildPodium()
        {
            Transform area = Thing("PodiumArea", Root.transform, new Vector3(-6, 0, 0)).transform;
            Podium = area.gameObject.AddComponent<PodiumControlManager>();
            area.gameObject.AddComponent<NetworkIdentity>();
            Set(Podium, "centerPodiumParent", new[] { Box("Podium", area, new Vector3(0, 0.25f, 0), new Vector3(3, 0.5f, 3)) });
            Set(Podium, "screen", Box("PodiumScreen", area, new Vector3(0, 2, -1.5f), new Vector3(3, 1.7f, 0.1f)));
            Set(Podium, "stehpult", Box("Stehpult", area, new Vector3(0, 1, 0.8f), new Vector3(0.6f, 1.1f, 0.5f)));
            Set(Podium, "seatingAreaLeft", Box("SeatingAreaLeft", area, new Vector3(-2, 0.2f, 0), new Vector3(1, 0.4f, 3)));
            Set(Podium, "seatingAreaRight", Box("SeatingAreaRight", area, new Vector3(2, 0.2f, 0), new Vector3(1, 0.4f, 3)));
            Set(Podium, "stepsLeft", Box("StepsLeft", area, new Vector3(-1, 0.1f, 1.8f), new Vector3(1, 0.2f, 0.6f)));
            Set(Podium, "stepsRight", Box("StepsRight", area, new Vector3(1, 0.1f, 1.8f), new Vector3(1, 0.2f, 0.6f)));
            Set(Podium, "cushionsLeft", new[] { Box("CushionLeft", area, new Vector3(-2, 0.45f, 0), new Vector3(0.5f, 0.1f, 0.5f)) });
            Set(Podium, "cushionsRight", new[] { Box("CushionRight", area, new Vector3(2, 0.45f, 0), new Vector3(0.5f, 0.1f, 0.5f)) });
            Set(Podium, "infoBoardsLeft", new[] { Box("InfoBoardLeft", area, new Vector3(-3, 1.2f, -1.5f), new Vector3(1.5f, 1.5f, 0.1f)) });
            Set(Podium, "infoBoardsRight", new[] { Box("InfoBoardRight", area, new Vector3(3, 1.2f, -1.5f), new Vector3(1.5f, 1.5f, 0.1f)) });
            Set(Podium, "infoBoardsScreenside", new[] { Box("InfoBoardScreenside", area, new Vector3(0, 3.2f, -1.5f), new Vector3(3, 0.6f, 0.1f)) });
            foreach (Transform part in area)
                part.gameObject.SetActive(false);

            Canvas panel = Add<Canvas>("PodiumControlPanel", area);
            panel.renderMode = RenderMode.WorldSpace;
            panel.transform.localPosition = new Vector3(3.5f, 1.2f, 2);
            PodiumPanel = panel.gameObject.AddComponent<PodiumControlPanelUI>();
            Set(PodiumPanel, "statusText", Text("Status", panel.transform, ""));
            Set(PodiumPanel, "greyColor", new Color(0.5f, 0.5f, 0.5f, 1f));
            PodiumButton(panel.transform, "TogglePodiumAndBoardButton", "podiumAndBoard", "podiumAndBoardIconArrowUp");
            Set(PodiumPanel, "podiumAndBoardIconArrowDown", Add<MaterialSymbol>("ArrowDown", panel.transform.Find("TogglePodiumAndBoardButton/Circle")));
            PodiumButton(panel.transform, "TogglePodiumButton", "podium", "podiumIcon");
            PodiumButton(panel.transform, "ToggleBoardButton", "board", "boardIcon");

            // Players walking onto the podium's area are counted by its trigger.
            var trigger = Thing("CenterPodiumCollider", area, new Vector3(0, 1, 0));
            var box = trigger.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(3, 2, 3);
            Set(PodiumPanel, "centerPodiumCollider", trigger.AddComponent<CenterPodiumCollider>());
        }

        /// <summary>A panel button: its label, a circle image and an arrow symbol in it.</summary>
        void PodiumButton(Transform panel, string name, string prefix, string iconField)
        {
            Button button = Button(name, panel, "");
            Set(PodiumPanel, name, button);
            Set(PodiumPanel, prefix + "ButtonText", button.GetComponentInChildren<TextMeshProUGUI>(true));
            var circle = Add<Image>("Circle", button.transform);
            Set(PodiumPanel, prefix + "ImageCircle", circle);
            Set(PodiumPanel, iconField, Add<MaterialSymbol>("ArrowUp", circle.transform));
        }

        /// <summary>The sliding double door in the left wall; the sensor in front of it opens both.</summary>
        void BuildDoors()
        {
            Transform doorway = Thing("Doorway", Root.transform, new Vector3(-9.5f, 0, -6)).transform;
            Doors = new DoorController[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject door = Box(i == 0 ? "DoorLeft" : "DoorRight", doorway, new Vector3(0, 1.1f, i == 0 ? -0.4f : 0.4f), new Vector3(0.1f, 2.2f, 0.8f));
                door.AddComponent<NetworkIdentity>();
                Doors[i] = door.AddComponent<DoorController>();
                Set(Doors[i], "openPositionOffset", new Vector3(0, 0, i == 0 ? -0.8f : 0.8f));
            }
            GameObject sensor = Thing("DoorSensor", doorway, new Vector3(1, 1, 0));
            sensor.AddComponent<NetworkIdentity>();
            var area = sensor.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(4, 2, 3);
            var doorSensor = sensor.AddComponent<DoorSensor>();
            Set(doorSensor, "leftDoorBehaviour", Doors[0]);
            Set(doorSensor, "rightDoorBehaviour", Doors[1]);

            // The side door's animation opens and closes it for whoever walks up; the player hears it.
            GameObject sideDoor = Thing("SideDoor", Root.transform, new Vector3(-9.5f, 1.1f, 6));
            var nearby = sideDoor.AddComponent<BoxCollider>();
            nearby.isTrigger = true;
            nearby.size = new Vector3(3, 2.2f, 2);
            SideDoorAnimator = sideDoor.AddComponent<Animator>();
            SideDoorAnimator.runtimeAnimatorController = new RuntimeAnimatorController { name = "SideDoor", parameters = new[]
            {
                new AnimatorControllerParameter { name = "Open", type = AnimatorControllerParameterType.Trigger },
                new AnimatorControllerParameter { name = "Closed", type = AnimatorControllerParameterType.Trigger }
            } };
            var sound = sideDoor.AddComponent<AudioSource>();
            sound.playOnAwake = false;
            sound.clip = AudioClip.Create("DoorSound", 22050, 1, 44100, false);
            sideDoor.AddComponent<TriggerDoor>();
        }

        /// <summary>A poster on the right wall; it takes its picture's proportions.</summary>
        void BuildPoster()
        {
            GameObject poster = Thing("Poster", Root.transform, new Vector3(9.9f, 1.8f, 0));
            poster.transform.rotation = Quaternion.Euler(0, 90, 0);
            poster.AddComponent<MeshRenderer>();
            poster.AddComponent<PosterAutoScaler>().posterTexture = new Texture2D(1600, 800) { name = "Poster" };
        }

        /// <summary>
        /// The seating planners. The scene's, on the right, opens the room with its default layout,
        /// a U of chairs; its board opens the planner window, the old board the old panel and live camera
        /// for the same layouts. The library's marker, once placed, spawns the library's planner
        /// board (asset 38) above it: its layouts go around the marker, and deleting them removes
        /// the board. Chairs and tables are the library's, found by their prefabs' names.
        /// </summary>
        void BuildPlanners(GameObject chair, GameObject table)
        {
            GameObject scenarios = Thing("RoomScenarios", Root.transform, Vector3.zero);
            scenarios.AddComponent<NetworkIdentity>();
            scenarios.AddComponent<RoomScenario>();

            GameObject layout = Thing("SeatingLayout", Root.transform, new Vector3(5, 0, 1));
            GameObject board = Box("PlannerBoard", layout.transform, new Vector3(-1.5f, 1.2f, -3), new Vector3(0.8f, 0.6f, 0.1f));
            RoomScenarioPrefabManager manager = Planner(layout, board, chair, table);
            manager.defaultFormType = RoomScenarioForm.U_Form;
            Set(layout.GetComponent<UShapeRS>(), "chairsOnly", true);
            var window = Add<UIRoomScenarioController>("SeatingPlannerWindow", Canvas);
            Text("Title", window.transform, "Sitzplaner");
            PlannerControls(window.transform, window, window);
            Set(window, "deleteButton", Button("DeleteButton", window.transform, "Sitzordnung löschen"));

            LibraryPrefab("Sitzplaner").AddComponent<RoomScenarioSpawner>();
            GameObject placed = LibraryPrefab("SitzplanerTafel");
            GameObject origin = Thing("Layout", placed.transform, new Vector3(0, -1.698089f, 0));
            GameObject placedBoard = Box("Tafel", placed.transform, new Vector3(0, 0.5f, 0), new Vector3(1, 0.6f, 0.1f));
            Set(Planner(origin, placedBoard, chair, table), "RoomScenarioID", (RoomScenarioID)1);
            Set(placedBoard.GetComponent<RoomScenarioClickablePanel>(), "Parent", placed);

            GameObject oldBoard = Box("SeatingPlanBoard", layout.transform, new Vector3(-0.5f, 1.2f, -3), new Vector3(0.8f, 0.6f, 0.1f));
            oldBoard.tag = "Clickable";
            GameObject liveCamera = Thing("LiveCamera", layout.transform, new Vector3(0, 8, 0));
            liveCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
            liveCamera.AddComponent<Camera>();
            liveCamera.SetActive(false);
            GameObject panel = Node("SeatingPlanPanel", Canvas);
            panel.SetActive(false);
            var formSelect = panel.AddComponent<UIRoomScenarioFormSelect>();
            var planner = panel.AddComponent<sitzPlanerController>();
            Text("Title", panel.transform, "Sitzplan");
            PlannerControls(panel.transform, formSelect, planner);
            Set(formSelect, "LiveCamera", liveCamera);
            Set(formSelect, "controlPanel", panel);
            Set(formSelect, "RoomScenatioPrefabManager", manager);
            Set(planner, "circleRoomScenario", layout.GetComponent<CircleRS>());
            Set(planner, "uShapeRoomScenario", layout.GetComponent<UShapeRS>());
            Set(planner, "standardRowsRoomScenario", layout.GetComponent<StandardRowsRS>());
            Set(planner, "formSelect", formSelect);
            Set(planner, "RoomScenatioPrefabManager", manager);
            var oldClickable = oldBoard.AddComponent<SitzClickableGameobject>();
            Set(oldClickable, "FormManager", panel);
            Set(oldClickable, "LiveCamera", liveCamera);
            Set(oldClickable, "tooltipTransform", oldBoard.transform);
        }

        /// <summary>
        /// A planner: the manager and the three builders on the layouts' origin; the board (tag
        /// Clickable, on the Default layer the raycaster tests) opens the planner window for them.
        /// </summary>
        static RoomScenarioPrefabManager Planner(GameObject origin, GameObject board, GameObject chair, GameObject table)
        {
            var manager = origin.AddComponent<RoomScenarioPrefabManager>();
            var rows = origin.AddComponent<StandardRowsRS>();
            Set(rows, "deskOffset", new Vector3(2, 0, 2));
            Set(rows, "chairOnlyOffset", new Vector3(1, 0, 1.5f));
            var uShape = origin.AddComponent<UShapeRS>();
            var circle = origin.AddComponent<CircleRS>();
            foreach (MonoBehaviour builder in new MonoBehaviour[] { rows, uShape, circle })
            {
                Set(builder, "StuhlPrefab", chair);
                Set(builder, "TischPrefab", table);
            }
            Set(manager, "standardRowsRS", rows);
            Set(manager, "uShapeRS", uShape);
            Set(manager, "circleRS", circle);

            board.tag = "Clickable";
            var clickable = board.AddComponent<RoomScenarioClickablePanel>();
            Set(clickable, "roomScenarioPrefabManager", manager);
            Set(clickable, "tooltipTransform", board.transform);
            return manager;
        }

        /// <summary>
        /// The rounded wall's parts on the library's prefab, and its menu's buttons on the menu the
        /// asset library holds. The wall starts tall and bare; the short wall, the bars with their
        /// cushions on either side and the screen come from the menu.
        /// </summary>
        void BuildRoundedWall(GameObject prefab)
        {
            var wall = prefab.AddComponent<EditableRoundedWall>();
            var tall = WallPart<MeshCollider>("TallWall", prefab, new Vector3(0, 0.5f, 0), Vector3.one, true);
            Set(wall, "tallWall", tall.gameObject);
            Set(wall, "tallWallCollider", tall);
            var low = WallPart<MeshCollider>("ShortWall", prefab, new Vector3(0, 0.25f, 0), new Vector3(1, 0.5f, 1), false);
            low.enabled = false;
            Set(wall, "shortWall", low.gameObject);
            Set(wall, "shortWallCollider", low);
            Set(wall, "screen", WallPart<BoxCollider>("Screen", prefab, new Vector3(0, 0.75f, -1), new Vector3(0.6f, 0.4f, 0.2f), false).gameObject);
            Set(wall, "leftSideStand", WallPart<BoxCollider>("LeftBar", prefab, new Vector3(-0.3f, 0.25f, -3), new Vector3(0.3f, 0.5f, 2), false).gameObject);
            Set(wall, "rightSideStand", WallPart<BoxCollider>("RightBar", prefab, new Vector3(0.3f, 0.25f, -3), new Vector3(0.3f, 0.5f, 2), false).gameObject);
            Set(wall, "cushionsLeftSide", WallPart<BoxCollider>("CushionsLeft", prefab, new Vector3(-0.3f, 0.05f, -6), new Vector3(0.3f, 0.1f, 2), false).gameObject);
            Set(wall, "cushionsRightSide", WallPart<BoxCollider>("CushionsRight", prefab, new Vector3(0.3f, 0.05f, -6), new Vector3(0.3f, 0.1f, 2), false).gameObject);

            Transform menu = Canvas.Find("RoundedWallMenu");
            var manager = menu.GetComponent<EO_RoundedWallUIManager>();
            Set(manager, "standButton", Button("StandButton", menu, "Theke aufstellen"));
            Set(manager, "sideButton", Button("SideButton", menu, "Theke nach links"));
            Set(manager, "screenButton", Button("ScreenButton", menu, "Bildschirm anbringen"));
            Set(manager, "cushionsButton", Button("CushionsButton", menu, "Sitzkissen auslegen"));
            Set(manager, "closeButton", Button("WallMenuCloseButton", menu, "Schließen"));
        }

        /// <summary>A part of the wall (the prefab's scale applies), shown in the 3D view while active.</summary>
        static T WallPart<T>(string name, GameObject wall, Vector3 localPosition, Vector3 localScale, bool active) where T : Collider
        {
            GameObject part = Thing(name, wall.transform, localPosition);
            part.transform.localScale = localScale;
            part.SetActive(active);
            return part.AddComponent<T>();
        }

        GameObject LibraryPrefab(string name)
        {
            return AssetLibrary.AssetLibrary.Assets.Find(a => a != null && a.name == name).gameObject;
        }

        /// <summary>
        /// A planner's controls: the form toggles (legacy text labels) and close button of forms,
        /// the seat count, tables toggle (on: with tables), build and done buttons of builds.
        /// </summary>
        static void PlannerControls(Transform panel, MonoBehaviour forms, MonoBehaviour builds)
        {
            Set(forms, "Reihe", LabelledToggle("Reihe", panel, "Reihen"));
            Set(forms, "u_Form", LabelledToggle("UForm", panel, "U-Form"));
            Set(forms, "o_Form", LabelledToggle("OForm", panel, "O-Form"));
            Set(forms, "CloseButton", Button("PlannerCloseButton", panel, "Schließen"));
            var slider = Add<Slider>("SeatCount", panel);
            slider.minValue = 1;
            slider.maxValue = 20;
            slider.wholeNumbers = true;
            slider.value = 5;
            Set(builds, "valueSlider", slider);
            Toggle withTables = LabelledToggle("WithTables", panel, "Mit Tischen");
            withTables.isOn = true;
            Set(builds, "chairsOnlyToggle", withTables);
            Set(builds, "createNewCircleButton", Button("CreateButton", panel, "Erstellen"));
            Set(builds, "fertigButton", Button("DoneButton", panel, "Fertig"));
        }

        static Toggle LabelledToggle(string name, Transform parent, string label)
        {
            var toggle = Add<Toggle>(name, parent);
            Add<Text>("Label", toggle.transform).text = label;
            return toggle;
        }

        /// <summary>A solid box of that size standing at the position (its centre).</summary>
        static GameObject Box(string name, Transform parent, Vector3 localPosition, Vector3 size)
        {
            GameObject box = Thing(name, parent, localPosition);
            box.transform.localScale = size;
            box.AddComponent<BoxCollider>();
            return box;
        }
    }
}
