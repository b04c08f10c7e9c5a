/*
 * Binds the seat planner's controls to the three layout components. The create button builds the
 * layout chosen by the prefab manager's current form type, using the slider's value cut to an int.
 * The toggle switches all three components between desks and chairs only, and the finish button
 * closes the form.
 */
using UnityEngine;
using UnityEngine.UI;

public class sitzPlanerController : MonoBehaviour
{
    [Header("Slider")]
    [SerializeField] private Slider valueSlider;

    [Header("Button and Toggles")]
    [SerializeField] private Button createNewCircleButton;
    [SerializeField] private Button fertigButton;
    [SerializeField] private Toggle chairsOnlyToggle;

    [Header("RoomScenario")]
    [SerializeField] public CircleRS circleRoomScenario;
    [SerializeField] public UShapeRS uShapeRoomScenario;
    [SerializeField] public StandardRowsRS standardRowsRoomScenario;

    [SerializeField] private UIRoomScenarioFormSelect formSelect;
    [SerializeField] private RoomScenarioPrefabManager RoomScenatioPrefabManager;

    void Awake()
    {
        // Removing before adding keeps Awake from stacking duplicate runtime listeners.
        // RemoveAllListeners leaves persistent listeners assigned in the Inspector in place.
        RemoveListeners();
        AddListeners();
    }

    /// <summary>
    /// Fügt die Button- und Toggle-Listener hinzu.
    /// </summary>
    private void AddListeners()
    {
        createNewCircleButton.onClick.AddListener(CreatNew);
        fertigButton.onClick.AddListener(closePanel);
        chairsOnlyToggle.onValueChanged.AddListener(ToggleWithTable);
        // Applies the toggle's current state once, so all three components start in step with the
        // UI.
        ToggleWithTable(chairsOnlyToggle.isOn);
    }

    /// <summary>
    /// Entfernt die Button- und Toggle-Listener.
    /// </summary>
    private void RemoveListeners()
    {
        createNewCircleButton.onClick.RemoveAllListeners();
        chairsOnlyToggle.onValueChanged.RemoveAllListeners();
    }
    #region Methoden
    private void CreatNew()
    {

        if (RoomScenatioPrefabManager.currentformType == RoomScenarioForm.O_Form)
        {
            circleRoomScenario.CreateCircleRoomScenario((int)valueSlider.value);
        }
        else if (RoomScenatioPrefabManager.currentformType == RoomScenarioForm.U_Form)
        {
            uShapeRoomScenario.creatNewScenario((int)valueSlider.value);
        }
        else if (RoomScenatioPrefabManager.currentformType == RoomScenarioForm.ColumnRow)
        {
            standardRowsRoomScenario.creatNewScenario((int)valueSlider.value);
        }
        else
        {
            Debug.LogError("Unknown Room Scenario Form Type");
        }
    }

    private void ToggleWithTable(bool state)
    {
        // The toggle being on means desks are included, so each component gets the inverse as its
        // chairs-only flag.
        circleRoomScenario.SetChairsOnly(!state);
        uShapeRoomScenario.SetChairsOnly(!state);
        standardRowsRoomScenario.SetChairsOnly(!state);
    }

    private void closePanel()
    {        
        formSelect.ClosebuttonOnClick();
    }
    #endregion
}
