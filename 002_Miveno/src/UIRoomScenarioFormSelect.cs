using _Miveno.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel for picking the table layout; the three toggles act as a radio group, so exactly one stays
/// on.
/// </summary>
public class UIRoomScenarioFormSelect : MonoBehaviour
{
    //- Serialize Fields
    [SerializeField] private GameObject LiveCamera;

    [Header("Control Panel")] 
    [SerializeField] private GameObject controlPanel;
    
    [Header("Buttons")]
    [SerializeField] private Button CloseButton;
    [SerializeField] private Toggle Reihe;
    [SerializeField] private Toggle u_Form;
    [SerializeField] private Toggle o_Form;


    [Header("prefab Manager")] 
    [SerializeField] private RoomScenarioPrefabManager RoomScenatioPrefabManager;

    private void Start()
    {
        setListener();
    }

    private void Awake()
    {
        // Runs in Awake, before Start attaches listeners, so setting the toggles here fires no
        // change handlers.
        FormSelect(RoomScenatioPrefabManager.currentformType);

        Reihe.isOn = RoomScenatioPrefabManager.currentformType ==  RoomScenarioForm.ColumnRow;
        
        u_Form.isOn = RoomScenatioPrefabManager.currentformType ==  RoomScenarioForm.U_Form;
        o_Form.isOn = RoomScenatioPrefabManager.currentformType ==  RoomScenarioForm.O_Form;
        
        // The toggles' isOn values must be set before this, since it colours each label from them.
        setTextColor();
    }

    private void setListener()
    {
        // Listeners are added only once, in Start; the handlers below detach and reattach them
        // temporarily.
        Reihe.onValueChanged.AddListener(ReiheOnValueChanged);

        u_Form.onValueChanged.AddListener(U_FormOnValueChanged);
        
        o_Form.onValueChanged.AddListener(O_FormOnValueChanged);

        CloseButton.onClick.AddListener(ClosebuttonOnClick);

        
    }
    // this method is called when the Reihe Toggle value changes
    private void ReiheOnValueChanged(bool value)
    {
        // Turning a toggle on switches the form; turning it off is refused, so the group never
        // ends with none selected.
        if (value)
        {
            RoomScenatioPrefabManager.SetForm(RoomScenarioForm.ColumnRow);
            
            // prevent onValueChanged events on other Toggles while setting their state
            u_Form.onValueChanged.RemoveListener(U_FormOnValueChanged);
            // Without detaching, setting isOn to false below would call the other handlers, and
            // each of those would set its own toggle back on.
            o_Form.onValueChanged.RemoveListener(O_FormOnValueChanged);
            
            u_Form.isOn = false;
            o_Form.isOn = false;
            // now reattach the listeners
            u_Form.onValueChanged.AddListener(U_FormOnValueChanged);
            o_Form.onValueChanged.AddListener(O_FormOnValueChanged);
           
            
        }
        else
        {
            // Unchecking the active toggle turns it straight back on, which runs this handler
            // again with true.
            Reihe.isOn = true;
        }
                
        setTextColor();
    }
    
    // this method is called when the U_Form Toggle value changes
    private void U_FormOnValueChanged(bool value)
    {
        if (value)
        {
            RoomScenatioPrefabManager.SetForm(RoomScenarioForm.U_Form);
            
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
    
    // this method is called when the O_Form Toggle value changes
    private void O_FormOnValueChanged(bool value)
    {
        if (value)
        {
            RoomScenatioPrefabManager.SetForm(RoomScenarioForm.O_Form);
            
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
    
    // set the form on the prefab manager and updates the toggles accordingly
    private void FormSelect(RoomScenarioForm form)
    {
        RoomScenatioPrefabManager.SetForm(form);

        Reihe.isOn = form ==  RoomScenarioForm.ColumnRow;
        u_Form.isOn = form == RoomScenarioForm.U_Form;
        o_Form.isOn = form == RoomScenarioForm.O_Form;
    }

    // called when the close button is clicked, it disables the control panel and live camera GameObjects
    public void ClosebuttonOnClick()
    {
        // Closing hides the panel and camera and returns the game state to Normal for any event
        // listeners.
        controlPanel.SetActive(false);
        LiveCamera.SetActive(false);
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
    }
    
    // updates the colors of the toggle texts
    private void setTextColor()
    {
        Color32 activeColor = new Color32(137, 186, 22, 255); //#89BA16
     
        // säulenreihe Toggle text color
        Reihe.GetComponentInChildren<Text>().color = 
            Reihe.isOn ? activeColor : Color.black;
        
        // U-Tischform Toggle text color
        u_Form.GetComponentInChildren<Text>().color =
            u_Form.isOn ? activeColor : Color.black;
        
        // O-Tischform Toggle text color
        o_Form.GetComponentInChildren<Text>().color =
            o_Form.isOn ? activeColor : Color.black;
    }
}
