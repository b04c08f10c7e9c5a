/*
 * Runs a window where the user picks one of three room layout forms, sets a count on a slider,
 * switches tables on or off, and creates or deletes a room scenario. OpenWindow attaches the
 * control listeners. SetRoomScenarioPrefabManager must then supply the manager that every handler
 * forwards to, and it syncs the controls to that manager's current form. The three form toggles
 * act as a radio group that cannot be left empty. Closing clears the manager, removes all
 * listeners, sends a GameStateChanged event with Normal and hides the window.
 */
using System;
using _Miveno.Scripts;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

public class UIRoomScenarioController : UIWindow
{
    /// <summary>
    /// Assigned in Awake so other code can reach the window; each Awake overwrites it, so with
    /// several instances it points to the last one to wake.
    /// </summary>
    public static UIRoomScenarioController Instance;
    
    [Header("Buttons")]
    [SerializeField] private Button CloseButton;
    [SerializeField] private Button deleteButton;
    
    
    [Header("Slider")]
    [SerializeField] private Slider valueSlider;
    
    [Header("Button and Toggles")]
    [SerializeField] private Button createNewCircleButton;
    [SerializeField] private Button fertigButton;
    [SerializeField] private Toggle chairsOnlyToggle;
    
    
    [Header("Form")]
    [SerializeField] private Toggle Reihe;
    [SerializeField] private Toggle u_Form;
    [SerializeField] private Toggle o_Form;
    
    [Header("RoomScenario")]
    [SerializeField] public CircleRS circleRoomScenario;
    [SerializeField] public UShapeRS uShapeRoomScenario;
    [SerializeField] public StandardRowsRS standardRowsRoomScenario;


    [Header("prefab Manager")] 
    [SerializeField] private RoomScenarioPrefabManager roomScenarioPrefabManager;
    
    /// <summary>
    /// Public and assigned from outside; ToggleDeleteRoomScenario removes it from the asset library
    /// only when it is not null.
    /// </summary>
    public GameObject currentRoomScenarioPrefab;

    private void Awake()
    {
        base.Awake();
        Instance = this;
    }
    
    public void ToggleUIRoomScenarioController()
    {
        // Active decides the direction, so one call site can both open and close the window.
        if (Active)
            CloseWindow();
        else
            OpenWindow();
    }

    private void OpenWindow()
    {
        Activate();
        // Listeners are added on every open and removed with RemoveAllListeners on close, so
        // opening the window again does not stack duplicate handlers.
        AddButtonListeners();
    }

    private void CloseWindow()
    {
        // After closing, handlers have no manager until SetRoomScenarioPrefabManager is called
        // again.
        roomScenarioPrefabManager = null;
        RemoveButtonListeners();
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
        Deactivate();
    }

    private void AddButtonListeners()
    {
        Reihe.onValueChanged.AddListener(ReiheOnValueChanged);
        u_Form.onValueChanged.AddListener(U_FormOnValueChanged);
        o_Form.onValueChanged.AddListener(O_FormOnValueChanged);
        CloseButton.onClick.AddListener(CloseWindow);
        createNewCircleButton.onClick.AddListener(UpdateScenario);
        fertigButton.onClick.AddListener(CloseWindow);
        chairsOnlyToggle.onValueChanged.AddListener(ToggleWithTable);
        deleteButton.onClick.AddListener(ToggleDeleteRoomScenario);
    }

    private void RemoveButtonListeners()
    {
        createNewCircleButton.onClick.RemoveAllListeners();
        chairsOnlyToggle.onValueChanged.RemoveAllListeners();
        Reihe.onValueChanged.RemoveAllListeners();
        u_Form.onValueChanged.RemoveAllListeners();
        o_Form.onValueChanged.RemoveAllListeners();
        CloseButton.onClick.RemoveAllListeners();
        fertigButton.onClick.RemoveAllListeners();
        deleteButton.onClick.RemoveAllListeners();
    }

    public void SetRoomScenarioPrefabManager(RoomScenarioPrefabManager rsPrefabManager)
    {
        // A null manager closes the window at once, because every control handler dereferences it.
        if (rsPrefabManager != null)
        {
            roomScenarioPrefabManager = rsPrefabManager;
            SetupMenu();
        }
        else
        {
            Debug.LogWarning("UIRoomScenarioController: roomScenarioPrefabManager cannot be null. Menu will not function and will be closed.");
            CloseWindow();
        }
    }

    private void SetupMenu()
    {        
        // set with table
        roomScenarioPrefabManager.ToggleWithTable(chairsOnlyToggle.isOn);
        
        // set form
        FormSelect(roomScenarioPrefabManager.currentformType);
        Reihe.isOn = roomScenarioPrefabManager.currentformType == RoomScenarioForm.ColumnRow;
        u_Form.isOn = roomScenarioPrefabManager.currentformType == RoomScenarioForm.U_Form;
        o_Form.isOn = roomScenarioPrefabManager.currentformType == RoomScenarioForm.O_Form;
        
        setTextColor();
        
    }

    private void ReiheOnValueChanged(bool value)
    {
        // Only a true value applies a form; turning the active toggle off is undone in the else
        // branch.
        if(value)
        {
            roomScenarioPrefabManager.SetForm(RoomScenarioForm.ColumnRow);
            // disable other toggles without calling their events
            u_Form.onValueChanged.RemoveListener(U_FormOnValueChanged);
            o_Form.onValueChanged.RemoveListener(O_FormOnValueChanged);
            u_Form.isOn = false;
            o_Form.isOn = false;
            u_Form.onValueChanged.AddListener(U_FormOnValueChanged);
            o_Form.onValueChanged.AddListener(O_FormOnValueChanged);
        }
        else 
        {
            // Example: clicking Reihe while it is on delivers false, this line sets it back to
            // true, and the setter calls this handler again with true, which reapplies ColumnRow
            // and clears the other two.
            Reihe.isOn = true;
        }
        // Runs on both branches, so the highlight always matches the toggle states after any
        // change.
        setTextColor();
    }

    private void U_FormOnValueChanged(bool value)
    {
        if(value)
        {
            // Same pattern as the Reihe handler, with U_Form as the selected form.
            roomScenarioPrefabManager.SetForm(RoomScenarioForm.U_Form);
            // disable other toggles without calling their events
            Reihe.onValueChanged.RemoveListener(ReiheOnValueChanged);
            o_Form.onValueChanged.RemoveListener(O_FormOnValueChanged);
            Reihe.isOn = false;
            o_Form.isOn = false;
            Reihe.onValueChanged.AddListener(ReiheOnValueChanged);
            o_Form.onValueChanged.AddListener(O_FormOnValueChanged);
        }
        else 
        {
            u_Form.isOn = true;
        }
        setTextColor();
    }

    private void O_FormOnValueChanged(bool value)
    {
        if(value)
        {
            // Same pattern again, with O_Form as the selected form.
            roomScenarioPrefabManager.SetForm(RoomScenarioForm.O_Form);
            // disable other toggles without calling their events
            Reihe.onValueChanged.RemoveListener(ReiheOnValueChanged);
            u_Form.onValueChanged.RemoveListener(U_FormOnValueChanged);
            Reihe.isOn = false;
            u_Form.isOn = false;
            Reihe.onValueChanged.AddListener(ReiheOnValueChanged);
            u_Form.onValueChanged.AddListener(U_FormOnValueChanged);
        }
        else 
        {
            o_Form.isOn = true;
        }
        setTextColor();
    }

    private void FormSelect(RoomScenarioForm form)
    {
        // The manager's form is set before the toggles change, so any handler fired by the setters
        // sees the new form already in place.
        roomScenarioPrefabManager.SetForm(form);
        
        Reihe.isOn = (form == RoomScenarioForm.ColumnRow);
        u_Form.isOn = (form == RoomScenarioForm.U_Form);
        o_Form.isOn = (form == RoomScenarioForm.O_Form);
    }

    private void UpdateScenario()
    {
            // The cast truncates the slider value, so 7.8 becomes 7, and the manager receives that
            // count.
            roomScenarioPrefabManager.CreateNew((int)valueSlider.value);
    }
    
    /// <summary>
    /// Picks the builder that matches the manager's current form and hands it the truncated slider
    /// value; O_Form maps to the circle builder.
    /// </summary>
    private void CreateNew()
    {
        if (roomScenarioPrefabManager.currentformType == RoomScenarioForm.O_Form)
        {
            circleRoomScenario.CreateCircleRoomScenario((int)valueSlider.value);
        }
        
        else if (roomScenarioPrefabManager.currentformType == RoomScenarioForm.U_Form)
        {
            uShapeRoomScenario.creatNewScenario((int)valueSlider.value);
        }
        else if (roomScenarioPrefabManager.currentformType == RoomScenarioForm.ColumnRow)
        {
            standardRowsRoomScenario.creatNewScenario((int)valueSlider.value);
        }
        else
        {
            // Any form value outside the three handled ones builds nothing and only logs an error.
            Debug.LogError("Unknown Room Scenario Form Type");
        }

    }

    private void ToggleWithTable(bool state)
    {
        // Passes the toggle state to the manager unchanged.
        roomScenarioPrefabManager.ToggleWithTable(state);
    }
    
    private void ToggleWithTableOld(bool state)
    {
        // Here the state is inverted, so a toggle that is on sets chairs-only to false on all
        // three builders.
        circleRoomScenario.SetChairsOnly(!state);
        uShapeRoomScenario.SetChairsOnly(!state);
        standardRowsRoomScenario.SetChairsOnly(!state);
    }
    
    private void setTextColor()
    {
        // The highlight colour goes on the selected toggle's label, and the other labels are set
        // to white.
        Color32 color = new Color32(137, 186, 22, 255);

        // Uses the first Text component found on the toggle or its children.
        Reihe.GetComponentInChildren<Text>().color = Reihe.isOn ? color : Color.white;
        u_Form.GetComponentInChildren<Text>().color = u_Form.isOn ? color : Color.white;
        o_Form.GetComponentInChildren<Text>().color = o_Form.isOn ? color : Color.white;
    }

    /// <summary>
    /// The scenario is despawned by its ID, cast to int, before the library entry is removed. The
    /// library step is skipped when no prefab is set.
    /// </summary>
    private void ToggleDeleteRoomScenario()
    {
            
        // Delete RoomScenario
        RoomScenario.Instance.RequestDespawnScenario(
            (int)roomScenarioPrefabManager.GetRoomScenarioID());
        
        // remove entry from library
        if (currentRoomScenarioPrefab != null)
        {
            AssetLibraryManager.Instance.RequestRemovePrefab(currentRoomScenarioPrefab);
        }
        

    }

}
